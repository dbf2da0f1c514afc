// Stand-in for the engine's player: runs the client's scene at about 30 frames a second and, for a
// person at a terminal, prints what the screens show and takes input as lines
// (`dotnet run --project stubs/UnityPlayer`; type `help` for the commands).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityPlayer
{
	public static class Program
	{
		private const string Help = "commands: show | type <element> <text> | set <element> <value> | click <element> | rightclick <element> | hover <element> | drag <element> <dx> <dy> | "
			+ "key <KeyCode> [seconds] | scroll <amount> | button <Context|Select> | point <object name> | wait <seconds> | quit; "
			+ "an element is its name, a button's text, a field's label or the label before it, with #N for the N-th match";
		private const float FrameTime = 1f / 30f;

		private static SceneBuilder.Scene scene;
		private static float resumeAt;
		private static KeyCode heldKey;

		public static void Main(string[] args)
		{
			string folder = AppContext.BaseDirectory;
			EngineHost.EchoLog = false;
			scene = SceneBuilder.Build(Path.Combine(folder, "UI"), Path.Combine(folder, "client-settings.json"), Path.Combine(folder, "player-prefs.json"));
			Console.WriteLine("Void Kingdoms client (player stand-in). " + Help);

			var lines = new ConcurrentQueue<string>();
			bool inputEnded = false;
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					lines.Enqueue(line);
				inputEnded = true;
			}) { IsBackground = true }.Start();

			int logsShown = 0, urlsShown = 0, soundsShown = 0;
			string shown = "";
			bool quit = false;
			while (!quit && !EngineHost.QuitRequested)
			{
				var frameStart = DateTime.UtcNow;
				EngineHost.Tick(FrameTime);

				var logs = EngineHost.Logs;
				for (; logsShown < logs.Count; logsShown++)
				{
					if (logs[logsShown].Type != LogType.Log)
						Console.WriteLine($"[{logs[logsShown].Type}] {logs[logsShown].Message}");
				}
				for (; urlsShown < EngineHost.OpenedUrls.Count; urlsShown++)
					Console.WriteLine("[opened] " + EngineHost.OpenedUrls[urlsShown]);
				for (; soundsShown < EngineHost.PlayedSounds.Count; soundsShown++)
					Console.WriteLine("[sound] " + EngineHost.PlayedSounds[soundsShown].Clip?.name);
				string open = string.Join(", ", OpenDocuments().Select(d => d.name));
				if (open != shown)
					Console.WriteLine("[screens] " + ((shown = open) == "" ? "none" : open));

				if (heldKey != KeyCode.None && Time.time >= resumeAt)
				{
					EngineHost.ReleaseKey(heldKey);
					heldKey = KeyCode.None;
				}
				while (!quit && !EngineHost.QuitRequested && Time.time >= resumeAt && lines.TryDequeue(out string line))
					quit |= Handle(line.Trim());
				quit |= inputEnded && lines.IsEmpty && Time.time >= resumeAt;

				var rest = TimeSpan.FromSeconds(FrameTime) - (DateTime.UtcNow - frameStart);
				if (rest > TimeSpan.Zero)
					Thread.Sleep(rest);
			}
			EngineHost.SendApplicationQuit();
			EngineHost.Tick(FrameTime);
		}

		private static bool Handle(string line)
		{
			string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return false;
			string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
			Console.WriteLine("> " + line);
			switch (words[0])
			{
				case "show":
					Show();
					break;
				case "type" when words.Length > 1:
					if (FindElement(rest, e => e is TextField, out string text) is TextField field)
					{
						field.Focus();
						// The whole text is assigned at once, with no key events per character as
						// real typing would send.
						field.value = text;
					}
					else
						Console.WriteLine("No text field named " + words[1]);
					break;
				case "set" when words.Length > 2:
					if (!SetValue(FindElement(rest, e => e.GetType().GetProperty("value") != null, out string value), value))
						Console.WriteLine("Nothing to set in " + rest);
					break;
				case "click" or "rightclick" or "hover" when rest != "":
					if (FindElement(rest) is VisualElement element)
						Press(element, words[0]);
					else
						Console.WriteLine("Nothing named " + rest);
					break;
				case "drag" when words.Length > 2:
					string[] parts = rest.Split(' ');
					if (parts.Length >= 3 && float.TryParse(parts[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
						&& float.TryParse(parts[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy)
						&& FindElement(string.Join(' ', parts[..^2])) is VisualElement dragged)
						Drag(dragged, new Vector3(dx, dy, 0));
					else
						Console.WriteLine("drag <element> <dx> <dy>");
					break;
				case "key" when words.Length > 1 && Enum.TryParse(words[1], true, out KeyCode key):
					if (words.Length > 2 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float held))
					{
						EngineHost.HoldKey(heldKey = key);
						resumeAt = Time.time + held;
					}
					else
						EngineHost.PressKey(key);
					(OpenDocuments().Select(d => d.rootVisualElement.focusController?.focusedElement).FirstOrDefault(f => f != null) as VisualElement)?.SendEvent(new KeyDownEvent { keyCode = key });
					break;
				case "scroll" when float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float amount):
					EngineHost.Scroll(amount);
					break;
				case "button" when rest != "":
					EngineHost.PressButton(rest);
					break;
				case "point" when rest != "":
					var target = WorldImages().FirstOrDefault(g => g.name == rest) ?? WorldImages().FirstOrDefault(g => g.name.StartsWith(rest, StringComparison.OrdinalIgnoreCase));
					if (target != null)
						EngineHost.SetMousePosition(scene.Camera.WorldToScreenPoint(Middle(target)));
					else
						Console.WriteLine("No world image named " + rest);
					break;
				case "wait" when float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
					resumeAt = Time.time + seconds;
					break;
				case "quit":
					return true;
				default:
					Console.WriteLine(Help);
					break;
			}
			return false;
		}

		/// <summary>
		/// The documents of the active screens and menus, in scene order.
		/// </summary>
		private static IEnumerable<UIDocument> OpenDocuments() => scene.Gui.GetComponentsInChildren<UIDocument>(false);

		private static IEnumerable<GameObject> WorldImages() =>
			scene.WorldImages.transform.Cast<Transform>().SelectMany(manager => manager.Cast<Transform>()).Select(t => t.gameObject).Where(g => g.activeInHierarchy);

		/// <summary>
		/// The middle of the object's collision mesh (a unit's picture), or its position.
		/// </summary>
		private static Vector3 Middle(GameObject target)
		{
			Vector3[] vertices = target.GetComponent<MeshCollider>()?.sharedMesh?.vertices ?? new Vector3[0];
			Vector3 sum = Vector3.zero;
			foreach (Vector3 vertex in vertices)
				sum += target.transform.rotation * vertex;
			return target.transform.position + (vertices.Length > 0 ? sum / vertices.Length : Vector3.zero);
		}

		/// <summary>
		/// The N-th visible element (`name#N`, the first without) in screen order that has the
		/// address as its name or, failing that, as its button text, its field label or, for a
		/// field with neither, the text of the last Label before it in its parent.
		/// </summary>
		private static VisualElement FindElement(string address, Func<VisualElement, bool> kind = null)
		{
			int hash = address.LastIndexOf('#'), index = 0;
			if (hash > 0 && int.TryParse(address.Substring(hash + 1), out int n) && n > 0)
			{
				index = n - 1;
				address = address.Substring(0, hash);
			}
			var elements = OpenDocuments().SelectMany(d => Visible(d.rootVisualElement)).Where(kind ?? (_ => true)).ToList();
			var named = elements.Where(e => e.name == address).ToList();
			return (named.Count > 0 ? named : elements.Where(e => Caption(e) == address).ToList()).ElementAtOrDefault(index);
		}

		/// <summary>
		/// The longest leading words of the line that address an element; the rest is the value.
		/// </summary>
		private static VisualElement FindElement(string line, Func<VisualElement, bool> kind, out string value)
		{
			string[] words = line.Split(' ');
			for (int count = words.Length - 1; count > 0; count--)
			{
				if (FindElement(string.Join(' ', words[..count]), kind) is VisualElement element)
				{
					value = string.Join(' ', words[count..]);
					return element;
				}
			}
			value = "";
			return FindElement(line, kind);
		}

		private static string Caption(VisualElement element)
		{
			if (element is Button button)
				return button.text;
			if (element.GetType().GetProperty("label")?.GetValue(element) is string label && label != "")
				return label;
			if (element.name != null || element.GetType().GetProperty("value") == null || element.parent == null)
				return null;
			var siblings = element.parent.hierarchy.Children().ToList();
			return siblings.Take(siblings.IndexOf(element)).OfType<Label>().LastOrDefault()?.text;
		}

		/// <summary>
		/// A field's value set through its value property, so its change event fires.
		/// </summary>
		private static bool SetValue(VisualElement element, string value)
		{
			switch (element)
			{
				case TextField field:
					field.value = value;
					return true;
				case DropdownField dropdown when dropdown.choices.Contains(value):
					dropdown.value = value;
					return true;
				case Slider slider when float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number):
					slider.value = number;
					return true;
				case Toggle toggle when value is "on" or "off":
					toggle.value = value == "on";
					return true;
			}
			return false;
		}

		private static Vector3 Centre(VisualElement element) => new Vector3(element.worldBound.x + element.worldBound.width / 2, element.worldBound.y + element.worldBound.height / 2, 0);

		/// <summary>
		/// The mouse onto the element, then a left click, a right button press and release, or
		/// nothing more (hover).
		/// </summary>
		private static void Press(VisualElement element, string how)
		{
			Vector3 position = Centre(element);
			// Hover sends only a MouseOverEvent, with no pointer enter or move events as real
			// input would send.
			element.SendEvent(new MouseOverEvent { mousePosition = position });
			if (how == "click")
				element.SendEvent(new ClickEvent { position = position });
			else if (how == "rightclick")
			{
				element.SendEvent(new PointerDownEvent { position = position, button = 1 });
				element.SendEvent(new MouseDownEvent { mousePosition = position, button = 1 });
				// No MouseUpEvent follows the release, unlike a real right click in the engine.
				element.SendEvent(new PointerUpEvent { position = position, button = 1 });
			}
		}

		/// <summary>
		/// Pointer down on the element, moved by the offset and released; after the press the
		/// element that captured the pointer receives the events, as in the engine.
		/// </summary>
		private static void Drag(VisualElement element, Vector3 offset)
		{
			Vector3 start = Centre(element);
			element.SendEvent(new PointerDownEvent { position = start });
			VisualElement captured = element.panel?.GetCapturingElement(0) ?? element;
			captured.SendEvent(new PointerMoveEvent { position = start + offset });
			captured.SendEvent(new PointerUpEvent { position = start + offset });
		}

		private static IEnumerable<VisualElement> Visible(VisualElement element)
		{
			if (element.style.display.value == DisplayStyle.None || element.style.visibility.value == Visibility.Hidden)
				yield break;
			yield return element;
			foreach (VisualElement child in element.hierarchy.Children())
			{
				foreach (VisualElement descendant in Visible(child))
					yield return descendant;
			}
		}

		private static void Show()
		{
			foreach (UIDocument document in OpenDocuments())
			{
				var lines = Visible(document.rootVisualElement).Select(e => (Element: e, Text: Describe(e))).Where(l => l.Text != null)
					.Select(l => "  " + l.Text + (l.Element.enabledInHierarchy ? "" : " (disabled)")).ToList();
				if (lines.Count > 0)
					Console.WriteLine("== " + document.name + Environment.NewLine + string.Join(Environment.NewLine, lines));
			}
			var images = WorldImages().ToList();
			var tiles = images.Where(g => g.GetComponent<GridTileImage>() != null).ToList();
			if (images.Count > 0)
			{
				Vector3 forward = scene.Camera.transform.rotation * new Vector3(0, 0, 1);
				var followed = typeof(CameraController).GetField("followTarget", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene.Camera.GetComponent<CameraController>()) as GameObject;
				string distance = followed ? (scene.Camera.transform.position - followed.transform.position).magnitude.ToString("F2", CultureInfo.InvariantCulture) : "-";
				Console.WriteLine($"== World images (pointed at: {Singleton<SelectionManager>.Instance.CurrentHighlighted?.Name ?? "nothing"}; cursor: {(EngineHost.CursorTexture ? EngineHost.CursorTexture.name : "default")}; "
					+ $"camera: heading {MathF.Atan2(forward.x, forward.z) * 180 / MathF.PI:F0}°, distance {distance})");
			}
			foreach (GameObject image in images.Except(tiles))
				Console.WriteLine($"  {image.name} at {image.transform.position}");
			if (tiles.Count > 0)
				Console.WriteLine($"  {tiles.Count} tiles ({string.Join(", ", tiles.Where(t => t.GetComponent<GridTileImage>().Highlighted).Select(t => t.name).DefaultIfEmpty("none"))} highlighted)");
		}

		private static string Describe(VisualElement element)
		{
			string name = element.name != null ? element.name + ": " : "";
			switch (element)
			{
				case Button button:
					return $"[{button.text}]" + (string.IsNullOrEmpty(element.name) ? "" : $" ({element.name})");
				case TextField field:
					return $"{name}{field.label} \"{(field.isPasswordField ? new string('*', field.value.Length) : field.value)}\"";
				case Toggle toggle:
					return $"{name}[{(toggle.value ? "x" : " ")}] {toggle.label}";
				case TextElement textElement when textElement.text != "":
					return name + textElement.text;
			}
			Background background = element.style.backgroundImage.value;
			Texture2D image = background.texture ? background.texture : background.sprite?.texture;
			if (image)
				return $"{name}image {image.name} {image.width}x{image.height}";
			if (element.name != null && element.style.opacity.keyword == StyleKeyword.Undefined && element.style.opacity.value > 0)
				return $"{element.name} (opacity {element.style.opacity.value.ToString("0.##", CultureInfo.InvariantCulture)})";
			var value = element.GetType().GetProperty("value");
			if (value != null && element.GetType().GetProperty("label") is { } label)
				return $"{name}{label.GetValue(element) ?? element.GetType().Name} = {value.GetValue(element)}";
			return null;
		}
	}
}
