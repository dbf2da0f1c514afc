// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Values count up from zero here, unlike Unity's (Backspace is 8).
	/// </summary>
	public enum KeyCode
	{
		None,
		Backspace,
		Tab,
		Return,
		Escape,
		Space,
		Delete,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter,
		UpArrow, DownArrow, RightArrow, LeftArrow,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
	}

	/// <summary>
	/// Input state set by the host through EngineHost; "Down" states last one frame.
	/// </summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();
		internal static readonly HashSet<string> buttonsDown = new HashSet<string>();

		public static Vector3 mousePosition { get; internal set; }
		public static Vector2 mouseScrollDelta { get; internal set; }

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		/// <summary>
		/// A button name that is not defined just reads false, unlike Unity, which throws.
		/// </summary>
		public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);

		internal static void EndFrame()
		{
			down.Clear();
			buttonsDown.Clear();
			mouseScrollDelta = Vector2.zero;
			foreach (KeyCode key in tapped)
				held.Remove(key);
			tapped.Clear();
		}

		internal static void Clear()
		{
			EndFrame();
			held.Clear();
			mousePosition = Vector3.zero;
		}
	}
}
