/*
 * Mirrors the units of one unit manager as UnitImage children. SetUnitManager unsubscribes from
 * and clears the previous manager, builds an image for each existing unit, and follows the added
 * and removed events. Passing null leaves no images. Sprites load by the unit type's image name
 * and sounds by key, both asynchronously.
 */
using System.Collections.Generic;
using UnityEngine;
using VoidKingdoms.Game;

/// <summary>
/// Keeps one unit image per unit of the current world, with the unit's sprite.
/// </summary>
public class UnitImageManager : MonoBehaviour
{
    [SerializeField] private UnitImage unitImagePrefab;
    [SerializeField] private AssetLoader assetLoader;

    private UnitManager unitManager;
    private readonly Dictionary<Unit, UnitImage> unitImages = new Dictionary<Unit, UnitImage>();

    public void SetUnitManager(UnitManager manager)
    {
        if (unitManager != null)
        {
            unitManager.UnitAdded -= OnUnitAdded;
            unitManager.UnitRemoved -= OnUnitRemoved;
        }
        foreach (var image in unitImages.Values)
            Destroy(image.gameObject);
        unitImages.Clear();

        unitManager = manager;
        if (unitManager == null)
            return;

        unitManager.UnitAdded += OnUnitAdded;
        unitManager.UnitRemoved += OnUnitRemoved;
        foreach (var unit in unitManager.GetUnits())
            AddUnitImage(unit);
    }

    public UnitImage GetUnitImage(Unit unit) => unit != null && unitImages.TryGetValue(unit, out var image) ? image : null;

    /// <summary>
    /// The image can be destroyed while the clip loads, and Unity's null check after the await then
    /// skips playing.
    /// </summary>
    public async void PlaySound(UnitImage unitImage, string soundKey)
    {
        var clip = await assetLoader.LoadAudioClipAsync(soundKey);
        if (unitImage)
            unitImage.PlaySound(clip);
    }

    private void OnUnitAdded(ObjectAddedEventArgs<Unit> e) => AddUnitImage(e.Added);

    private void OnUnitRemoved(ObjectRemovedEventArgs<Unit> e)
    {
        // Remove returns false for a unit with no image, so a duplicate or unknown removal does
        // nothing.
        if (unitImages.Remove(e.Removed, out var image))
            Destroy(image.gameObject);
    }

    private async void AddUnitImage(Unit unit)
    {
        var image = Instantiate(unitImagePrefab, transform);
        image.name = "Unit " + unit.Name;
        image.gameObject.SetActive(true);
        unitImages[unit] = image;
        image.SetUnit(unit);

        // The image is stored before this await, so a removal during the load destroys it and the
        // check below skips the sprite.
        var sprite = await assetLoader.InstantiateSpriteAsync(unit.TypeData.ImageName);
        if (image)
            image.SetSprite(sprite);
    }
}
