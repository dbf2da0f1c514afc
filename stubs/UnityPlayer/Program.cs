// Stand-in for the engine's player: runs the client's scene at about 30 frames a second and, for a
// person at a terminal, prints what the screens show and takes input as lines
// (`dotnet run --project stubs/UnityPlayer`; type `help` for the commands).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityPlayer
{
	public static class Program
	{
		private const string Help = "commands: show | type <element> <text> | click <element name or button text> | key <KeyCode> | button <Context|Select> | point <object name> | wait <seconds> | quit";
		private const float FrameTime = 1f / 30f;

		private static SceneBuilder.Scene scene;
		private static float resumeAt;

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

			int logsShown = 0, urlsShown = 0;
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
				string open = string.Join(", ", OpenDocuments().Select(d => d.name));
				if (open != shown)
					Console.WriteLine("[screens] " + ((shown = open) == "" ? "none" : open));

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
					if (FindElement(words[1]) is TextField field)
					{
						field.Focus();
						field.value = words.Length > 2 ? words[2] : "";
					}
					else
						Console.WriteLine("No text field named " + words[1]);
					break;
				case "click" when rest != "":
					if (FindElement(rest) is VisualElement element)
						element.SendEvent(new ClickEvent());
					else
						Console.WriteLine("Nothing to click named " + rest);
					break;
				case "key" when Enum.TryParse(rest, true, out KeyCode key):
					EngineHost.PressKey(key);
					(OpenDocuments().Select(d => d.rootVisualElement.focusController?.focusedElement).FirstOrDefault(f => f != null) as VisualElement)?.SendEvent(new KeyDownEvent { keyCode = key });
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

		private static VisualElement FindElement(string nameOrText) => OpenDocuments()
			.SelectMany(d => Visible(d.rootVisualElement))
			.OrderBy(e => e.name == nameOrText ? 0 : 1)
			.FirstOrDefault(e => e.name == nameOrText || (e is Button button && button.text == nameOrText));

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
				Console.WriteLine("== " + document.name);
				foreach (VisualElement element in Visible(document.rootVisualElement))
				{
					string text = Describe(element);
					if (text != null)
						Console.WriteLine("  " + text + (element.enabledInHierarchy ? "" : " (disabled)"));
				}
			}
			var images = WorldImages().ToList();
			var tiles = images.Where(g => g.GetComponent<GridTileImage>() != null).ToList();
			if (images.Count > 0)
				Console.WriteLine($"== World images (pointed at: {Singleton<SelectionManager>.Instance.CurrentHighlighted?.Name ?? "nothing"})");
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
			var value = element.GetType().GetProperty("value");
			if (value != null && element.GetType().GetProperty("label") is { } label)
				return $"{name}{label.GetValue(element) ?? element.GetType().Name} = {value.GetValue(element)}";
			return null;
		}
	}
}
