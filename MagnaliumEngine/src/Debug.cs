using System;

namespace MagnaliumEngine
{
	//static Debug holds a static event MessageLogged that takes a DebugMessage parameter. Any class can subscribe to Debug.MessageLogged to receive these events.
	//all you have to do is:
	//Debug.MessageLogged += Whatever; //subscribe
	//void Whatever(object sender, DebugMessage message) { }
	//Debug.MessageLogged -= Whatever //unsubscribe, only needed if your object isn't destroyed yet the subscriber is destroyed.
	public static class Debug
	{
		/// <summary>
		/// Handlers run synchronously on the thread that calls Log, in subscription order. A
		/// handler that throws stops the later handlers and passes the exception to the caller of
		/// Log.
		/// </summary>
		public static event EventHandler<DebugMessage> MessageLogged;
		/// <summary>
		/// Logs a generic message. See other overloads to suit your needs.
		/// </summary>
		public static void Log(string text, DebugMessageType type = DebugMessageType.General, object sender = null)
		{
			// The message is built even when nobody is subscribed, so its timestamp is the moment
			// of this call. Every listener receives the same instance and time.
			DebugMessage message = new DebugMessage(type, text);

			// The null check skips the call when there are no subscribers. The sender may be null,
			// since every overload defaults it to null.
			MessageLogged?.Invoke(sender, message);
		}

		/// <summary>
		/// Colloquial convenience method to log a warning.
		/// </summary>
		public static void LogWarning(string text, object sender = null) => Log(text, DebugMessageType.Warning, sender);

		/// <summary>
		/// Colloquial convenience method to log an error.
		/// </summary>
		public static void LogError(string text, object sender = null) => Log(text, DebugMessageType.Error, sender);

		/// <summary>
		/// Colloquial convenience method to log an successful audit.
		/// </summary>
		public static void LogAuditSuccess(string text, object sender = null) => Log(text, DebugMessageType.AuditSuccess, sender);

		/// <summary>
		/// Colloquial convenience method to log a failed audit.
		/// </summary>
		public static void LogAuditFail(string text, object sender = null) => Log(text, DebugMessageType.AuditFail, sender);

		/// <summary>
		/// Colloquial convenience method to log a game event.
		/// </summary>
		public static void LogGame(string text, object sender = null) => Log(text, DebugMessageType.Game, sender);

		/// <summary>
		/// Colloquial convenience method to log a verbose message.
		/// </summary>
		public static void LogVerbose(string text, object sender = null) => Log(text, DebugMessageType.Verbose, sender);
	}
}
