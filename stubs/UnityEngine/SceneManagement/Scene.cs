// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; set; }
	}
}
