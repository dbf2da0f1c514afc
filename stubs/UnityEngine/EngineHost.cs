// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UIElements;

namespace UnityEngine
{
	/// <summary>
	/// The host's side of the stand-in engine: the frame loop, input, and what scripts asked of the
	/// application. Not part of the real engine API.
	/// </summary>
	public static class EngineHost
	{
		public readonly record struct LogEntry(LogType Type, string Message);

		public readonly record struct PlayedSound(AudioSource Source, AudioClip Clip, float VolumeScale, float Pitch);

		private sealed class MainThreadContext : SynchronizationContext
		{
			public readonly ConcurrentQueue<(SendOrPostCallback, object)> Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

			public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue((d, state));

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Environment.CurrentManagedThreadId == mainThreadId)
				{
					d(state);
					return;
				}
				using var done = new ManualResetEventSlim();
				Post(s =>
				{
					try
					{
						d(s);
					}
					finally
					{
						done.Set();
					}
				}, state);
				done.Wait();
			}

			public override SynchronizationContext CreateCopy() => this;
		}

		private sealed class Waiter
		{
			public Awaitable Awaitable;
			public int Frame;
			public float Time;
			public bool EndOfFrame;
		}

		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<Waiter> waiters = new List<Waiter>();
		private static readonly MainThreadContext context = new MainThreadContext();
		private static readonly List<LogEntry> logs = new List<LogEntry>();
		private static readonly List<string> openedUrls = new List<string>();
		private static readonly List<PlayedSound> playedSounds = new List<PlayedSound>();
		private static int mainThreadId = -1;
		private static bool inEndOfFrame;
		private static Camera mainCamera;

		/// <summary>
		/// When true (the default), every Debug message is also written to Console.Error.
		/// </summary>
		public static bool EchoLog { get; set; } = true;

		public static IReadOnlyList<LogEntry> Logs
		{
			get
			{
				lock (logs)
					return logs.ToArray();
			}
		}

		/// <summary>
		/// File where PlayerPrefs are kept; null keeps them in memory only.
		/// </summary>
		public static string PlayerPrefsPath
		{
			get => PlayerPrefs.path;
			set => PlayerPrefs.path = value;
		}

		/// <summary>
		/// True once a script called Application.Quit.
		/// </summary>
		public static bool QuitRequested { get; internal set; }

		public static IReadOnlyList<string> OpenedUrls => openedUrls;
		public static IReadOnlyList<PlayedSound> PlayedSounds => playedSounds;

		/// <summary>
		/// The texture last given to Cursor.SetCursor (null for the default cursor).
		/// </summary>
		public static Texture2D CursorTexture { get; internal set; }

		/// <summary>
		/// The camera returned by Camera.main; when unset, the first Camera component found.
		/// </summary>
		public static Camera MainCamera
		{
			get
			{
				if (mainCamera)
					return mainCamera;
				return Object.FindFirstObjectByType<Camera>(FindObjectsInactive.Exclude) ?? Object.FindFirstObjectByType<Camera>(FindObjectsInactive.Include);
			}
			set => mainCamera = value;
		}

		/// <summary>
		/// Makes the calling thread the main thread: awaited Tasks resume on the frame loop.
		/// </summary>
		public static void Install()
		{
			mainThreadId = Environment.CurrentManagedThreadId;
			if (SynchronizationContext.Current != context)
				SynchronizationContext.SetSynchronizationContext(context);
		}

		/// <summary>
		/// Runs one frame: the 2-D physics step (collider positions), Start and Update, web
		/// requests, coroutines and Awaitables, posted continuations, end-of-frame work, then clears
		/// the one-frame input states.
		/// </summary>
		public static void Tick(float deltaTime)
		{
			Install();
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			inEndOfFrame = false;
			int frame = Time.frameCount;

			var behaviours = new List<MonoBehaviour>();
			foreach (GameObject gameObject in sceneObjects.ToArray())
			{
				foreach (Component component in gameObject.components.ToArray())
				{
					if (component is MonoBehaviour behaviour)
						behaviours.Add(behaviour);
				}
			}
			foreach (GameObject gameObject in sceneObjects.ToArray())
			{
				foreach (Component component in gameObject.components)
				{
					if (component is Collider2D collider)
						collider.bodyPosition = gameObject.transform.position;
				}
			}
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (!behaviour.destroyed && behaviour.enabledState && !behaviour.started)
				{
					behaviour.started = true;
					behaviour.SendMessage("Start");
				}
			}
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (!behaviour.destroyed && behaviour.enabledState && behaviour.started)
					behaviour.SendMessage("Update");
			}

			UnityWebRequest.PollAll();

			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.ReadyInFrame(frame))
					coroutine.Step();
			}
			CompleteWaiters(false, frame);

			int posted = context.Queue.Count;
			while (posted-- > 0 && context.Queue.TryDequeue(out (SendOrPostCallback callback, object state) item))
			{
				try
				{
					item.callback(item.state);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			inEndOfFrame = true;
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.ReadyAtEndOfFrame(frame))
					coroutine.Step();
			}
			CompleteWaiters(true, frame);
			coroutines.RemoveAll(c => c.done);

			Input.EndFrame();
		}

		/// <summary>
		/// A key pressed this frame: GetKeyDown and GetKey are true until the end of the next Tick.
		/// </summary>
		public static void PressKey(KeyCode key)
		{
			Input.down.Add(key);
			if (Input.held.Add(key))
				Input.tapped.Add(key);
		}

		/// <summary>
		/// A key pressed now and held until ReleaseKey: GetKeyDown is true this frame, GetKey until
		/// the release.
		/// </summary>
		public static void HoldKey(KeyCode key)
		{
			Input.down.Add(key);
			Input.held.Add(key);
		}

		public static void ReleaseKey(KeyCode key) => Input.held.Remove(key);

		/// <summary>
		/// The mouse wheel turned this frame (positive away from the user).
		/// </summary>
		public static void Scroll(float amount) => Input.mouseScrollDelta = new Vector2(0f, amount);

		/// <summary>
		/// A virtual button ("Context", "Select") pressed this frame.
		/// </summary>
		public static void PressButton(string buttonName) => Input.buttonsDown.Add(buttonName);

		/// <summary>
		/// Mouse position in screen pixels, origin at the bottom left.
		/// </summary>
		public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

		/// <summary>
		/// Sends OnApplicationQuit to the behaviours of every active object.
		/// </summary>
		public static void SendApplicationQuit()
		{
			foreach (GameObject gameObject in sceneObjects.ToArray())
			{
				if (!gameObject.activeInHierarchy)
					continue;
				foreach (Component component in gameObject.components.ToArray())
					(component as MonoBehaviour)?.SendMessage("OnApplicationQuit");
			}
		}

		/// <summary>
		/// Destroys every object and clears frame, input and recorded state, for a fresh scene.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject gameObject in sceneObjects.ToArray())
			{
				if (gameObject.transform.parent is null)
					Object.Destroy(gameObject);
			}
			sceneObjects.Clear();
			coroutines.Clear();
			waiters.Clear();
			context.Queue.Clear();
			UnityWebRequest.AbortAll();
			PointerCaptureHelper.captures.Clear();
			EventSystem.currentSystem = null;
			Input.Clear();
			Time.deltaTime = 0f;
			Time.time = 0f;
			Time.frameCount = 0;
			lock (logs)
				logs.Clear();
			openedUrls.Clear();
			playedSounds.Clear();
			QuitRequested = false;
			CursorTexture = null;
			mainCamera = null;
			PlayerPrefs.Reload();
		}

		internal static int EndOfFrameTarget => inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;

		internal static Awaitable WaitUntil(float seconds, bool endOfFrame)
		{
			var waiter = new Waiter
			{
				Awaitable = new Awaitable(),
				Frame = endOfFrame ? EndOfFrameTarget : Time.frameCount + 1,
				Time = Time.time + seconds,
				EndOfFrame = endOfFrame
			};
			waiters.Add(waiter);
			return waiter.Awaitable;
		}

		private static void CompleteWaiters(bool endOfFrame, int frame)
		{
			foreach (Waiter waiter in waiters.ToArray())
			{
				if (waiter.EndOfFrame != endOfFrame || frame < waiter.Frame || Time.time < waiter.Time)
					continue;
				waiters.Remove(waiter);
				waiter.Awaitable.Complete();
			}
		}

		internal static void AddLog(LogType type, string message)
		{
			lock (logs)
				logs.Add(new LogEntry(type, message));
			if (EchoLog)
				Console.Error.WriteLine($"[{type}] {message}");
		}

		internal static void RecordUrl(string url) => openedUrls.Add(url);

		internal static void RecordSound(AudioSource source, AudioClip clip, float volumeScale) => playedSounds.Add(new PlayedSound(source, clip, volumeScale, source.pitch));
	}
}
