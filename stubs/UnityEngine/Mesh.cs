// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] verticesValue = new Vector3[0];

		/// <summary>
		/// Reading gives a copy, as in the engine.
		/// </summary>
		public Vector3[] vertices
		{
			get => (Vector3[])verticesValue.Clone();
			set => verticesValue = (Vector3[])(value ?? new Vector3[0]).Clone();
		}

		public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
	}
}
