// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main => EngineHost.MainCamera;

		public float fieldOfView { get; set; } = 60f;
		public RenderTexture targetTexture { get; set; }

		public void Render()
		{
		}

		/// <summary>
		/// A ray from the camera position through a screen pixel (origin bottom left), using a
		/// perspective with the vertical fieldOfView, the screen's aspect and the transform's
		/// rotation (looking along +z when unrotated).
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
			float tanHalf = MathF.Tan(fieldOfView * MathF.PI / 360f);
			float ndcX = Screen.width > 0 ? position.x / Screen.width * 2f - 1f : 0f;
			float ndcY = Screen.height > 0 ? position.y / Screen.height * 2f - 1f : 0f;
			var local = new Vector3(ndcX * tanHalf * aspect, ndcY * tanHalf, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}
	}
}
