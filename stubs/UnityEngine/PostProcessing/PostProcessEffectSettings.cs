// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine.Rendering.PostProcessing
{
	public class ParameterOverride<T>
	{
		public T value;
		public bool overrideState;
	}

	public sealed class BoolParameter : ParameterOverride<bool>
	{
	}

	public class PostProcessEffectSettings : ScriptableObject
	{
		public BoolParameter enabled = new BoolParameter { value = true, overrideState = true };
	}

	public sealed class Bloom : PostProcessEffectSettings
	{
	}

	public sealed class ChromaticAberration : PostProcessEffectSettings
	{
	}
}
