// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	internal interface IAwaitableAwaiter
	{
		Awaitable Core { get; }
	}

	/// <summary>
	/// Result of an async method, completed on the frame loop. It is also an IEnumerator (MoveNext is
	/// true until it completes) so StartCoroutine and yield return accept it. Cancel abandons the
	/// method: code after its pending await never runs.
	/// </summary>
	[AsyncMethodBuilder(typeof(Awaitable.AwaitableAsyncMethodBuilder))]
	public class Awaitable : IEnumerator
	{
		private bool completed;
		private bool cancelled;
		private Exception error;
		private List<Action> continuations;
		private Awaitable awaiting;

		internal Awaitable()
		{
		}

		public bool IsCompleted => completed;

		public void Cancel()
		{
			if (completed)
				return;
			cancelled = true;
			awaiting?.Cancel();
			Complete(new OperationCanceledException());
		}

		public Awaiter GetAwaiter() => new Awaiter(this);

		/// <summary>
		/// Completes on the next frame, never at once.
		/// </summary>
		public static Awaitable NextFrameAsync() => EngineHost.WaitUntil(0f, false);

		public static Awaitable EndOfFrameAsync() => EngineHost.WaitUntil(0f, true);

		/// <summary>
		/// Completes on the first later frame at which the given game time has passed.
		/// </summary>
		public static Awaitable WaitForSecondsAsync(float seconds) => EngineHost.WaitUntil(seconds, false);

		bool IEnumerator.MoveNext() => !completed;
		object IEnumerator.Current => null;
		void IEnumerator.Reset() => throw new NotSupportedException();

		internal void Complete(Exception exception = null)
		{
			if (completed)
				return;
			completed = true;
			error = exception;
			List<Action> pending = continuations;
			continuations = null;
			if (exception != null && exception is not OperationCanceledException && pending == null)
				Debug.LogException(exception);
			if (pending == null)
				return;
			foreach (Action continuation in pending)
			{
				try
				{
					continuation();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Every registered continuation is kept and run, at once if already completed, and an
		/// instance is never reused, unlike Unity, which pools Awaitable instances so each may be
		/// awaited only once.
		/// </summary>
		internal void OnCompleted(Action continuation)
		{
			if (completed)
				continuation();
			else
				(continuations ??= new List<Action>()).Add(continuation);
		}

		internal void ThrowIfFailed()
		{
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// Resumes the state machine when the awaited thing completes, unless this was cancelled.
		/// </summary>
		internal Action Resume<TAwaiter>(TAwaiter awaiter, IAsyncStateMachine stateMachine)
		{
			awaiting = awaiter is IAwaitableAwaiter inner ? inner.Core : null;
			return () =>
			{
				if (!cancelled)
					stateMachine.MoveNext();
			};
		}

		public readonly struct Awaiter : ICriticalNotifyCompletion, IAwaitableAwaiter
		{
			private readonly Awaitable awaitable;

			internal Awaiter(Awaitable awaitable)
			{
				this.awaitable = awaitable;
			}

			public bool IsCompleted => awaitable.completed;
			public void OnCompleted(Action continuation) => awaitable.OnCompleted(continuation);
			public void UnsafeOnCompleted(Action continuation) => awaitable.OnCompleted(continuation);
			public void GetResult() => awaitable.ThrowIfFailed();
			Awaitable IAwaitableAwaiter.Core => awaitable;
		}

		public struct AwaitableAsyncMethodBuilder
		{
			private Awaitable task;

			public static AwaitableAsyncMethodBuilder Create() => new AwaitableAsyncMethodBuilder { task = new Awaitable() };

			public Awaitable Task => task;

			public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public void SetResult() => task.Complete();

			public void SetException(Exception exception) => task.Complete(exception);

			public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
				where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
				=> awaiter.OnCompleted(task.Resume(awaiter, stateMachine));

			public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
				where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
				=> awaiter.OnCompleted(task.Resume(awaiter, stateMachine));
		}

		public struct AwaitableAsyncMethodBuilder<T>
		{
			private Awaitable<T> task;

			public static AwaitableAsyncMethodBuilder<T> Create() => new AwaitableAsyncMethodBuilder<T> { task = new Awaitable<T>() };

			public Awaitable<T> Task => task;

			public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public void SetResult(T value)
			{
				task.result = value;
				task.core.Complete();
			}

			public void SetException(Exception exception) => task.core.Complete(exception);

			public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
				where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
				=> awaiter.OnCompleted(task.core.Resume(awaiter, stateMachine));

			public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
				where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
				=> awaiter.OnCompleted(task.core.Resume(awaiter, stateMachine));
		}
	}

	/// <summary>
	/// Result of an async method returning a value; awaiting it gives the value.
	/// </summary>
	[AsyncMethodBuilder(typeof(Awaitable.AwaitableAsyncMethodBuilder<>))]
	public class Awaitable<T>
	{
		/// <summary>
		/// Each Awaitable&lt;T&gt; owns its own core and result and is never returned to a pool,
		/// unlike Unity's pooled instances.
		/// </summary>
		internal readonly Awaitable core = new Awaitable();
		internal T result;

		internal Awaitable()
		{
		}

		public bool IsCompleted => core.IsCompleted;

		public void Cancel() => core.Cancel();

		public Awaiter GetAwaiter() => new Awaiter(this);

		public readonly struct Awaiter : ICriticalNotifyCompletion, IAwaitableAwaiter
		{
			private readonly Awaitable<T> awaitable;

			internal Awaiter(Awaitable<T> awaitable)
			{
				this.awaitable = awaitable;
			}

			public bool IsCompleted => awaitable.core.IsCompleted;
			public void OnCompleted(Action continuation) => awaitable.core.OnCompleted(continuation);
			public void UnsafeOnCompleted(Action continuation) => awaitable.core.OnCompleted(continuation);

			public T GetResult()
			{
				awaitable.core.ThrowIfFailed();
				return awaitable.result;
			}

			Awaitable IAwaitableAwaiter.Core => awaitable.core;
		}
	}
}
