// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// A running routine. Nested IEnumerators (Awaitables too) run inside it; null and unknown
	/// values wait a frame; WaitForEndOfFrame waits for the end of the frame; an AsyncOperation
	/// waits until it is done.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		private int waitFrame;
		private bool waitEndOfFrame;
		private AsyncOperation waitOperation;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool ReadyInFrame(int frame) => !done && !waitEndOfFrame && frame >= waitFrame && (waitOperation == null || waitOperation.isDone);

		internal bool ReadyAtEndOfFrame(int frame) => !done && waitEndOfFrame && frame >= waitFrame;

		internal void Step()
		{
			waitEndOfFrame = false;
			waitOperation = null;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop(false);
					return;
				}
				if (done)
					return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop(false);
						return;
					}
					continue;
				}

				switch (top.Current)
				{
					case WaitForEndOfFrame:
						waitEndOfFrame = true;
						waitFrame = EngineHost.EndOfFrameTarget;
						return;
					case AsyncOperation operation:
						waitOperation = operation;
						waitFrame = Time.frameCount + 1;
						return;
					case IEnumerator nested:
						stack.Push(nested);
						continue;
					default:
						waitFrame = Time.frameCount + 1;
						return;
				}
			}
		}

		internal void Stop(bool cancelAwaitables)
		{
			if (done)
				return;
			done = true;
			owner.coroutines.Remove(this);
			if (cancelAwaitables)
			{
				foreach (IEnumerator routine in stack)
					(routine as Awaitable)?.Cancel();
			}
		}
	}
}
