// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile sharedProfile = new PostProcessProfile();
	}
}
