// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}

		public float time { get; set; }
		public float value { get; set; }
	}

	/// <summary>
	/// Keys in time order, evaluated by straight lines between them.
	/// </summary>
	public class AnimationCurve
	{
		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys ?? new Keyframe[0];
		}

		public Keyframe[] keys { get; set; }

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0f;
			if (time <= keys[0].time)
				return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float span = b.time - a.time;
					return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}
