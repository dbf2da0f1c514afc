// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	/// <summary>
	/// A mixer whose groups each expose a volume parameter of the same name (0 dB at start).
	/// </summary>
	public class AudioMixer : Object
	{
		private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public AudioMixer(params string[] groupNames)
		{
			foreach (string groupName in groupNames)
			{
				groups.Add(new AudioMixerGroup(this) { name = groupName });
				parameters[groupName] = 0f;
			}
		}

		/// <summary>
		/// False, and nothing stored, when no parameter has that name.
		/// </summary>
		public bool SetFloat(string name, float value)
		{
			if (!parameters.ContainsKey(name))
				return false;
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

		/// <summary>
		/// Groups whose name contains the given text; "" gives them all.
		/// </summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.FindAll(g => g.name.Contains(subPath ?? "", StringComparison.OrdinalIgnoreCase)).ToArray();
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup(AudioMixer mixer)
		{
			audioMixer = mixer;
		}

		public AudioMixer audioMixer { get; }
	}
}
