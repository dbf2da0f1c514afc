// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine
{
	/// <summary>
	/// An operation finished by the frame loop; it can be yielded in a coroutine or awaited.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		private Awaitable awaitable;

		public bool isDone { get; private set; }
		public float progress => isDone ? 1f : 0f;
		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			if (isDone)
				return;
			isDone = true;
			completed?.Invoke(this);
			awaitable?.Complete();
		}

		internal Awaitable AsAwaitable()
		{
			if (awaitable == null)
			{
				awaitable = new Awaitable();
				if (isDone)
					awaitable.Complete();
			}
			return awaitable;
		}
	}

	public static class AsyncOperationAwaitableExtensions
	{
		public static Awaitable.Awaiter GetAwaiter(this AsyncOperation operation) => operation.AsAwaitable().GetAwaiter();
	}
}
