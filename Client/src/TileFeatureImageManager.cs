/*
 * Mirrors the tile features of one feature manager as TileFeatureImage children, each given a
 * model chosen by the feature's type name. SetTileFeatureManager only destroys the current images
 * and stores the manager. Update then compares the manager's features with the map every frame,
 * destroying images of features that are gone and creating images for new ones. A null manager
 * stops the comparison.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoidKingdoms.Game;

/// <summary>
/// Keeps one image per tile feature of the current world, with the feature's model.
/// </summary>
public class TileFeatureImageManager : MonoBehaviour
{
    [SerializeField] private TileFeatureImage tileFeatureImagePrefab;
    [SerializeField] private AssetLoader assetLoader;

    private TileFeatureManager tileFeatureManager;
    private readonly Dictionary<TileFeature, TileFeatureImage> tileFeatureImages = new Dictionary<TileFeature, TileFeatureImage>();

    public void SetTileFeatureManager(TileFeatureManager manager)
    {
        foreach (var image in tileFeatureImages.Values)
            Destroy(image.gameObject);
        tileFeatureImages.Clear();

        tileFeatureManager = manager;
    }

    public TileFeatureImage GetTileFeatureImage(TileFeature tileFeature) => tileFeature != null && tileFeatureImages.TryGetValue(tileFeature, out var image) ? image : null;

    public async void PlaySound(TileFeatureImage tileFeatureImage, string soundKey)
    {
        var clip = await assetLoader.LoadAudioClipAsync(soundKey);
        if (tileFeatureImage)
            tileFeatureImage.PlaySound(clip);
    }

    /// <summary>
    /// The feature manager raises no events, so features that came or went are found each frame.
    /// </summary>
    private void Update()
    {
        if (tileFeatureManager == null)
            return;

        // The features are copied once so that both passes below see the same set.
        var features = tileFeatureManager.GetTileFeatures().ToArray();
        // The gone keys are copied to an array first, because removing from the dictionary while
        // enumerating its keys would throw.
        foreach (var gone in tileFeatureImages.Keys.Except(features).ToArray())
        {
            Destroy(tileFeatureImages[gone].gameObject);
            tileFeatureImages.Remove(gone);
        }
        foreach (var feature in features.Where(f => !tileFeatureImages.ContainsKey(f)))
            AddTileFeatureImage(feature);
    }

    private async void AddTileFeatureImage(TileFeature feature)
    {
        var image = Instantiate(tileFeatureImagePrefab, transform);
        image.name = "Feature " + feature.Name;
        image.gameObject.SetActive(true);
        // The image is stored before its model loads, so the next frame does not create a second
        // image for the same feature.
        tileFeatureImages[feature] = image;
        image.SetTileFeature(feature);

        await assetLoader.InstantiateModelAsync(feature.GetType().Name, image.transform);
    }
}
