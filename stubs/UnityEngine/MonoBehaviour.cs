// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Script base. The message methods (Awake, OnEnable, Start, Update, OnDisable,
	/// OnApplicationQuit) are found by name, private and inherited ones included.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		private static readonly ConcurrentDictionary<(Type, string), MethodInfo> messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

		internal bool awoken;
		internal bool enabledState;
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>
		/// Runs the routine at once up to its first yield; fails with an error on an inactive object.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (destroyed || go is null || !go.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}

			var coroutine = new Coroutine(this, routine);
			coroutines.Add(coroutine);
			EngineHost.coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		/// <summary>
		/// Stops the coroutine and cancels any Awaitable it is running, so that work is abandoned.
		/// </summary>
		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				routine.Stop(true);
		}

		internal void RefreshState()
		{
			if (destroyed || go is null)
				return;

			if (!awoken && go.activeInHierarchy)
			{
				awoken = true;
				SendMessage("Awake");
				if (destroyed)
					return;
			}

			bool shouldBeEnabled = enabled && go.activeInHierarchy;
			if (shouldBeEnabled && !enabledState)
			{
				enabledState = true;
				SendMessage("OnEnable");
			}
			else if (!shouldBeEnabled && enabledState)
			{
				enabledState = false;
				SendMessage("OnDisable");
			}

			if (!go.activeInHierarchy)
			{
				foreach (Coroutine coroutine in coroutines.ToArray())
					coroutine.Stop(false);
			}
		}

		internal void SendMessage(string methodName)
		{
			MethodInfo method = messages.GetOrAdd((GetType(), methodName), key => FindMessage(key.Item1, key.Item2));
			if (method == null)
				return;
			try
			{
				method.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		private static MethodInfo FindMessage(Type type, string methodName)
		{
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
					return method;
			}
			return null;
		}

		internal override void DestroyComponent()
		{
			if (enabledState)
			{
				enabledState = false;
				SendMessage("OnDisable");
			}
			foreach (Coroutine coroutine in coroutines.ToArray())
				coroutine.Stop(false);
			base.DestroyComponent();
		}

		internal override void ResetAfterClone()
		{
			awoken = false;
			enabledState = false;
			started = false;
			coroutines = new List<Coroutine>();
		}
	}
}
