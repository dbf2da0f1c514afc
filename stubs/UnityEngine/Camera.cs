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

		/// <summary>
		/// The screen pixel (origin bottom left) a world point is seen at, the inverse of
		/// ScreenPointToRay; z is the point's depth in front of the camera.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
			float tanHalf = MathF.Tan(fieldOfView * MathF.PI / 360f);
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float depth = MathF.Abs(local.z) > 1e-6f ? local.z : 1e-6f;
			float ndcX = local.x / (depth * tanHalf * aspect);
			float ndcY = local.y / (depth * tanHalf);
			return new Vector3((ndcX + 1f) / 2f * Screen.width, (ndcY + 1f) / 2f * Screen.height, local.z);
		}
	}
}
