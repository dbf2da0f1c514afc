using System;
namespace MagnaliumEngine
{
	public readonly struct DebugMessage
	{
		/// <summary>
		/// The message typing for kind of readability in code or in message usage.
		/// </summary>
		public readonly DebugMessageType Type;
		/// <summary>
		/// When the message was created, in UTC.
		/// </summary>
		public readonly DateTime TimeStamp;
		/// <summary>
		/// The informational text of the same, containing details about what happened specifically.
		/// </summary>
		public readonly string Text;

		public DebugMessage(DebugMessageType type, string text)
		{
			Type = type;
			// The timestamp comes from the construction time, in UTC, not from when a listener
			// handles the message.
			TimeStamp = DateTime.UtcNow;
			Text = text;
		}

		/// <summary>
		/// This tests flag bits, so a combined type value can report several kinds at once.
		/// </summary>
		public bool HasType(DebugMessageType type) => Type.HasFlag(type);

		/// <summary>
		/// This uses exact equality rather than a flag test, so a combined value is never treated
		/// as General.
		/// </summary>
		public bool IsGeneral => Type == DebugMessageType.General;
		public bool IsWarning => HasType(DebugMessageType.Warning);
		public bool IsError => HasType(DebugMessageType.Error);
		public bool IsAuditSuccess => HasType(DebugMessageType.AuditSuccess);
		public bool IsAuditFail => HasType(DebugMessageType.AuditFail);
		public bool IsGame => HasType(DebugMessageType.Game);
		public bool IsVerbose => HasType(DebugMessageType.Verbose);
	}
}
