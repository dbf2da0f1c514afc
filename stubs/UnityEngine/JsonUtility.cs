// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>
		/// Fills the public fields of a new T (and of nested classes) from JSON; names are case-sensitive.
		/// </summary>
		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
	}
}
