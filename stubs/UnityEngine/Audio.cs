// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public enum AudioType
	{
		UNKNOWN,
		MPEG,
		OGGVORBIS,
		WAV
	}

	public class AudioClip : Object
	{
	}

	/// <summary>
	/// Nothing is heard; each PlayOneShot is recorded in EngineHost.PlayedSounds.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public float pitch { get; set; } = 1f;

		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

		public void PlayOneShot(AudioClip clip, float volumeScale) => EngineHost.RecordSound(this, clip, volumeScale);
	}
}
