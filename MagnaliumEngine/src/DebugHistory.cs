using System.Collections.Generic;

namespace MagnaliumEngine
{
	//an instance of DebugHistory logs all log messages in the order they were published, keeping at most MaxHistoryCount of them
	public class DebugHistory
	{
		/// <summary>
		/// History starts inactive and collects nothing until Activated is set to true.
		/// </summary>
		private bool activated;
		/// <summary>
		/// Control when old messages are loaded out based on a fixed number of maximum kept messages.
		/// </summary>
		public int MaxHistoryCount
		{
			get => maxHistoryCount;
			set
			{
				maxHistoryCount = value;
				// Lowering the limit drops the oldest messages at once. A limit of zero empties
				// the history.
				PruneHistory();
			}
		}

		private int maxHistoryCount = 100;
		/// <summary>
		/// The messages that were published via <see cref="Debug"/>.
		/// </summary>
		public IEnumerable<DebugMessage> Messages => messageQueue;
		/// <summary>
		/// Toggle whether messages should be gathered by activating or deactivating history.
		/// </summary>
		public bool Activated
		{
			get => activated;
			set
			{
				if (value == true)
					Activate();
				else
					Deactivate();
			}
		}

		/// <summary>
		/// Messages are kept in arrival order, oldest first, so pruning removes from the front.
		/// </summary>
		private readonly Queue<DebugMessage> messageQueue = new Queue<DebugMessage>();

		private void Activate()
		{
			// Unsubscribing first keeps a repeated activation from storing each message twice.
			Debug.MessageLogged -= OnDebugMessageLogged;
			Debug.MessageLogged += OnDebugMessageLogged;
			activated = true;
		}
		private void Deactivate()
		{
			Debug.MessageLogged -= OnDebugMessageLogged;
			activated = false;
		}

		private void PruneHistory()
		{
			while (messageQueue.Count > maxHistoryCount)
				messageQueue.Dequeue();
		}

		private void OnDebugMessageLogged(object sender, DebugMessage message)
		{
			messageQueue.Enqueue(message);
			// Pruning after each enqueue keeps the count at or below the limit.
			PruneHistory();
		}
	}
}
