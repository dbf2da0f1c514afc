// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Infinity = float.PositiveInfinity;

		public static float Log(float f) => MathF.Log(f);
		public static float Exp(float power) => MathF.Exp(power);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

		public static float Max(params float[] values)
		{
			if (values.Length == 0)
				return 0f;
			float max = values[0];
			foreach (float value in values)
			{
				if (value > max)
					max = value;
			}
			return max;
		}
	}
}
