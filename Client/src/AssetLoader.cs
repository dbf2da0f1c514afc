/*
 * Downloads textures, sprites, avatars, glTF models and OGG audio over HTTP and keeps one object
 * per name in a separate cache for each kind. Every Fetch method goes through
 * AssetCache.FetchAsset. Only the first request for a name runs the download, and later requests
 * wait frame by frame until that entry leaves Loading. Instantiate methods hand out copies, so
 * callers never alter the cached object. Models are imported into an inactive root under this
 * component, and SetupModel rebuilds each mesh's material with the configured shader and adds
 * colliders to meshes named Collision or Terrain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GLTFast;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class AssetLoader : MonoBehaviour // Manages downloading, storing, and loading assets.
{
	/// <summary>
	/// One cache entry. It starts in Loading and settles once PrefabObject is assigned, and
	/// FetchAsset's waiting callers poll for that change.
	/// </summary>
	public class AssetPrefab
	{
		public AssetLoader.AssetStatus Status => this.status;

		public Object PrefabObject
		{
			get { return this.prefabObject; }
			set
			{
				this.prefabObject = value;
				// A null result marks the entry Failed, anything else marks it Loaded. Waiting
				// callers are released either way.
				this.status = this.prefabObject == null ? AssetLoader.AssetStatus.Failed : AssetLoader.AssetStatus.Loaded;
			}
		}

		public AssetPrefab()
		{
			this.status = AssetLoader.AssetStatus.Loading;
			this.prefabObject = null;
		}

		private AssetLoader.AssetStatus status;

		private Object prefabObject;
	}

	/// <summary>
	/// T only affects the cast on return. Entries hold UnityEngine.Object, so an entry whose object
	/// is not a T comes back as null.
	/// </summary>
	public class AssetCache<T> where T : class
	{
		public async Awaitable<T> FetchAsset(string assetName, Func<Awaitable<Object>> sourceFunction)
		{
			AssetPrefab prefabData;
			// The first request inserts its Loading entry before awaiting, so concurrent requests
			// for the same name find it and wait instead of starting a second download.
			if (!this.cache.TryGetValue(assetName, out prefabData))
			{
				this.cache[assetName] = prefabData = new AssetPrefab();
				prefabData.PrefabObject = await sourceFunction();
				// The Failed entry stays cached, so later requests for this name get null without
				// another download.
				if (prefabData.Status == AssetLoader.AssetStatus.Failed)
				{
					Debug.LogWarning("Could not load asset: " + assetName);
					return default(T);
				}
			}

			// Only callers that found an existing entry can still see Loading here, because the
			// first caller's entry has already settled.
			while (prefabData.Status == AssetLoader.AssetStatus.Loading)
				await Awaitable.NextFrameAsync();

			return prefabData.PrefabObject as T;
		}

		/// <summary>
		/// Replaces any entry for the name with an already settled one, and a null asset is stored
		/// as Failed.
		/// </summary>
		public void StoreAsset(string assetName, Object asset)
		{
			AssetLoader.AssetPrefab value = new AssetPrefab { PrefabObject = asset };
			this.cache[assetName] = value;
		}

		public IReadOnlyDictionary<string, AssetLoader.AssetPrefab> Cache => this.cache;

		private readonly Dictionary<string, AssetLoader.AssetPrefab> cache = new Dictionary<string, AssetLoader.AssetPrefab>();
	}

	public enum AssetStatus
	{
		Loading,
		Loaded,
		Failed
	}

	public async Awaitable<Texture2D> FetchTextureAsync(string textureRelativeFilePath)
	{
		return await this.texturePrefabs.FetchAsset(textureRelativeFilePath, async () =>
		{
			// The relative path is both the cache key and the input to the URL. The same path
			// fetched as a sprite is downloaded again into the sprite cache.
			string url = VKClient.GetStaticDataUrl(textureRelativeFilePath);
			return await this.DownloadTextureAsync(url);
		});
	}

	public async Awaitable<Texture2D> InstantiateTextureAsync(string textureRelativeFilePath)
	{
		// This returns a copy, so the caller can change or destroy it without touching the cached
		// texture. A texture that failed to load gives null.
		Texture2D texture = await this.FetchTextureAsync(textureRelativeFilePath);
		return texture == null ? null : Object.Instantiate<Texture2D>(texture);
	}

	public async Awaitable<Texture2D> DownloadTextureAsync(string url)
	{
		if (this.debugDownloadUrls)
			Debug.Log("Downloading texture: " + url);

		using UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(url);
		await webRequest.SendWebRequest();
		// A failed download gives null, which the caches mark as Failed.
		if (webRequest.result != UnityWebRequest.Result.Success)
			return null;
		return DownloadHandlerTexture.GetContent(webRequest);
	}

	public async Awaitable<Sprite> FetchSpriteAsync(string spriteRelativeFilePath)
	{
		return await this.spritePrefabs.FetchAsset(spriteRelativeFilePath, async () =>
		{
			string url = VKClient.GetStaticDataUrl(spriteRelativeFilePath);
			return await this.DownloadSpriteAsync(url);
		});
	}

	public async Awaitable<Sprite> InstantiateSpriteAsync(string spriteRelativeFilePath)
	{
		Sprite sprite = await this.FetchSpriteAsync(spriteRelativeFilePath);
		return sprite == null ? null : Object.Instantiate<Sprite>(sprite);
	}

	public async Awaitable<Sprite> FetchAvatarAsync(string username, int size = 512)
	{
		// The key joins name and size, so "player" at 512 becomes "player_512", and each size is a
		// separate entry.
		return await this.avatarPrefabs.FetchAsset(username + "_" + size, async () => await this.DownloadAvatarAsync(username, size));
	}

	public async Awaitable<Sprite> DownloadAvatarAsync(string username, int size = 512)
	{
		string url = VKClient.GetAvatarUrl(size, username);
		Sprite sprite = await this.DownloadSpriteAsync(url);

		// Uses the same key as FetchAvatarAsync, so a direct call refreshes the cached avatar.
		// Through FetchAvatarAsync, the waiting entry is replaced by one already holding this
		// sprite.
		this.avatarPrefabs.StoreAsset(username + "_" + size, sprite);
		return sprite;
	}

	public async Awaitable<Sprite> InstantiateAvatarAsync(string spriteRelativeFilePath)
	{
		// The argument is used as the username, at the default size of 512.
		Sprite sprite = await this.FetchAvatarAsync(spriteRelativeFilePath);
		return sprite == null ? null : Object.Instantiate<Sprite>(sprite);
	}

	public async Awaitable<Sprite> DownloadSpriteAsync(string url)
	{
		Texture2D texture = await this.DownloadTextureAsync(url);
		if (texture == null)
			return null;
		// The rect covers the whole texture.
		Rect rect = new Rect(0f, 0f, texture.width, texture.height);
		// The pivot sits at the bottom centre, and pixels per unit equals the width, so the sprite
		// is one unit wide. A 256 by 512 texture becomes 1 by 2 units.
		return Sprite.Create(texture, rect, new Vector2(0.5f, 0f), texture.width, 0U, SpriteMeshType.Tight, Vector4.zero, true);
	}

	public async Awaitable<GameObject> InstantiateModelAsync(string modelName, Transform parentTransform)
	{
		GameObject prefab = await this.modelPrefabs.FetchAsset(modelName, async () =>
		{
			string url = VKClient.GetStaticDataUrl("models/" + modelName + ".glb");
			return await this.DownloadModelAsync(url);
		});
		// A model that failed to download or import is cached as null, and there is nothing to copy.
		if (prefab == null)
			return null;
		GameObject model = Object.Instantiate<GameObject>(prefab, parentTransform);
		model.SetActive(true);
		return model;
	}

	private async Awaitable<GameObject> DownloadModelAsync(string url)
	{
		if (this.debugDownloadUrls)
			Debug.Log("Downloading model: " + url);

		using UnityWebRequest uwr = UnityWebRequest.Get(url);
		await uwr.SendWebRequest();
		GltfImport gltfImport = new GltfImport();
		// The URL is passed as the base for resolving any external references inside the binary.
		if (!await gltfImport.LoadGltfBinary(uwr.downloadHandler.data, new Uri(url)))
		{
			gltfImport.Dispose();
			return null;
		}

		// Outside play mode no scene objects are created, and the model counts as Failed.
		if (!Application.isPlaying)
		{
			gltfImport.Dispose();
			return null;
		}

		// A URL ending in "models/tree.glb" names the root "tree".
		GameObject modelRoot = new GameObject(Path.GetFileNameWithoutExtension(url));
		// The cached template stays inactive under this component, and InstantiateModelAsync
		// activates each copy instead.
		modelRoot.SetActive(false);
		modelRoot.transform.parent = transform;
		await gltfImport.InstantiateMainSceneAsync(modelRoot.transform);
		this.SetupModel(modelRoot.transform);
		return modelRoot;
	}

	private void SetupModel(Transform modelTransform)
	{
		// Children are handled first. A node without a MeshRenderer still gets its subtree
		// processed before returning.
		foreach (Transform child in modelTransform)
		{
			this.SetupModel(child);
		}

		MeshRenderer meshRenderer;
		if (!modelTransform.TryGetComponent<MeshRenderer>(out meshRenderer))
			return;

		// A Collision mesh only gives physics shape. It gets a collider on the Terrain layer and
		// is hidden.
		if (modelTransform.name == "Collision")
		{
			modelTransform.gameObject.AddComponent<MeshCollider>();
			modelTransform.gameObject.layer = LayerMask.NameToLayer("Terrain");
			meshRenderer.enabled = false;
			return;
		}

		// A Terrain mesh gets the same collider and layer but stays visible with the rebuilt
		// material.
		if (modelTransform.name == "Terrain")
		{
			modelTransform.gameObject.AddComponent<MeshCollider>();
			modelTransform.gameObject.layer = LayerMask.NameToLayer("Terrain");
		}

		// Copying the shared material keeps other renderers that use it unaffected.
		Material sourceMaterial = UnityEngine.Object.Instantiate<Material>(meshRenderer.sharedMaterial);
		Texture mainTexture = meshRenderer.sharedMaterial.mainTexture;
		if (mainTexture != null)
		{
			// This changes the texture itself, which stays shared with the original material.
			mainTexture.wrapMode = TextureWrapMode.Clamp;
		}

		Color color = sourceMaterial.color;
		// The glTF values are read before the shader is swapped and then written under the
		// property names modelShader uses. A roughness of 0.3 gives a glossiness of 0.7.
		float glossiness = 1f - sourceMaterial.GetFloat("roughnessFactor");
		Color emissionColor = sourceMaterial.GetColor("emissiveFactor");
		sourceMaterial.shader = modelShader;
		sourceMaterial.SetInt("_Mode", 2);
		sourceMaterial.mainTexture = mainTexture;
		sourceMaterial.color = color;
		sourceMaterial.SetFloat("_Glossiness", glossiness);
		sourceMaterial.SetColor("_EmissionColor", emissionColor);
		// Emission is switched on only for a non-black emissive colour.
		if (emissionColor != Color.black)
		{
			sourceMaterial.EnableKeyword("_EMISSION");
		}

		sourceMaterial.SetPass(0);
		// Gives this renderer its own material instance.
		meshRenderer.material = sourceMaterial;
	}

	public async Awaitable<AudioClip> LoadAudioClipAsync(string soundName)
	{
		// The sound name is used unchanged as both the cache key and the static data path. The
		// file is requested as OGG Vorbis.
		return await this.audioPrefabs.FetchAsset(soundName, async () => await this.DownloadAudioClip(VKClient.GetStaticDataUrl(soundName)));
	}

	private async Awaitable<AudioClip> DownloadAudioClip(string url)
	{
		if (this.debugDownloadUrls)
			Debug.Log("Downloading audio clip: " + url);
		
		using UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.OGGVORBIS);
		await uwr.SendWebRequest();
		if (uwr.result != UnityWebRequest.Result.Success)
			return null;
		return DownloadHandlerAudioClip.GetContent(uwr);
	}

	/// <summary>
	/// Shader that every imported mesh material is switched to, set in the inspector.
	/// </summary>
	[SerializeField]
	private Shader modelShader;

	/// <summary>
	/// When set, each download logs its URL.
	/// </summary>
	[SerializeField]
	private bool debugDownloadUrls;

	/// <summary>
	/// Each asset kind has its own cache, so equal names in different caches do not collide.
	/// </summary>
	private readonly AssetLoader.AssetCache<Texture2D> texturePrefabs = new AssetLoader.AssetCache<Texture2D>();

	private readonly AssetLoader.AssetCache<Sprite> spritePrefabs = new AssetLoader.AssetCache<Sprite>();

	private readonly AssetLoader.AssetCache<Sprite> avatarPrefabs = new AssetLoader.AssetCache<Sprite>();

	private readonly AssetLoader.AssetCache<GameObject> modelPrefabs = new AssetLoader.AssetCache<GameObject>();

	private readonly AssetLoader.AssetCache<AudioClip> audioPrefabs = new AssetLoader.AssetCache<AudioClip>();
}
