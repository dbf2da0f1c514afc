// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Preferences kept in the JSON file at EngineHost.PlayerPrefsPath (in memory when it is null),
	/// written on every change. A missing key reads as the given default.
	/// </summary>
	public static class PlayerPrefs
	{
		private sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		private static string filePath;
		private static Store store;

		internal static string path
		{
			get => filePath;
			set
			{
				filePath = value;
				store = null;
			}
		}

		private static Store Data => store ??= Load();

		/// <summary>
		/// Unity's PlayerPrefs also has DeleteKey, DeleteAll and Save, which this stub lacks.
		/// </summary>
		public static bool HasKey(string key) => Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);

		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Data.Floats.TryGetValue(key, out float value) ? value : defaultValue;
		public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out int value) ? value : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out string value) ? value : defaultValue;

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Data.Floats[key] = value;
			Save();
		}

		public static void SetInt(string key, int value)
		{
			Remove(key);
			Data.Ints[key] = value;
			Save();
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Data.Strings[key] = value ?? "";
			Save();
		}

		internal static void Reload() => store = null;

		private static void Remove(string key)
		{
			Data.Ints.Remove(key);
			Data.Floats.Remove(key);
			Data.Strings.Remove(key);
		}

		private static Store Load()
		{
			// Unlike Unity, which always persists to the platform's store, a null path keeps
			// everything in memory only. Save then writes nothing, and the data lasts until path
			// is set or Reload is called.
			if (filePath == null || !File.Exists(filePath))
				return new Store();
			try
			{
				return JsonSerializer.Deserialize<Store>(File.ReadAllText(filePath), options) ?? new Store();
			}
			catch (JsonException e)
			{
				Debug.LogWarning($"PlayerPrefs file '{filePath}' could not be read: {e.Message}");
				return new Store();
			}
		}

		private static void Save()
		{
			if (filePath == null)
				return;
			string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
			Directory.CreateDirectory(directory);
			File.WriteAllText(filePath, JsonSerializer.Serialize(store, options));
		}
	}
}
