// Stand-in for the Unity engine API (the glTFast package), written from this project's callers (not the real package).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GLTFast
{
	public class ImportSettings
	{
	}

	/// <summary>
	/// No geometry is read: any non-empty data loads, and the scene is one child, named after the
	/// file, with a MeshRenderer whose Material has the glTF defaults (roughness 1, no emission).
	/// </summary>
	public class GltfImport
	{
		private string sceneName;

		public GltfImport(object downloadProvider = null, object deferAgent = null, object materialGenerator = null, object logger = null)
		{
		}

		public Task<bool> LoadGltfBinary(byte[] bytes, Uri uri = null, ImportSettings importSettings = null, CancellationToken cancellationToken = default)
		{
			if (bytes == null || bytes.Length == 0)
				return Task.FromResult(false);
			sceneName = uri != null ? Path.GetFileNameWithoutExtension(uri.AbsolutePath) : "Mesh";
			return Task.FromResult(true);
		}

		public Task<bool> InstantiateMainSceneAsync(Transform parent, CancellationToken cancellationToken = default)
		{
			if (sceneName == null)
				return Task.FromResult(false);
			var node = new GameObject(sceneName);
			node.transform.parent = parent;
			node.transform.position = parent.position;
			var material = new Material(null) { name = sceneName, color = Color.white };
			material.SetFloat("roughnessFactor", 1f);
			material.SetColor("emissiveFactor", Color.black);
			node.AddComponent<MeshRenderer>().material = material;
			return Task.FromResult(true);
		}

		public void Dispose()
		{
		}
	}
}
