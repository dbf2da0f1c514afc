/*
 * Mirrors the items of one item manager as ItemImage children. SetItemManager drops the old
 * manager's subscriptions and images, creates an image for each existing item, and then keeps the
 * map in step through the added and removed events. A null manager leaves it empty. Sprites and
 * sounds load asynchronously through the asset loader.
 */
using System.Collections.Generic;
using UnityEngine;
using VoidKingdoms.Game;

/// <summary>
/// Keeps one item image per item lying in the current world.
/// </summary>
public class ItemImageManager : MonoBehaviour
{
    [SerializeField] private ItemImage itemImagePrefab;
    [SerializeField] private AssetLoader assetLoader;

    private ItemManager itemManager;
    private readonly Dictionary<Item, ItemImage> itemImages = new Dictionary<Item, ItemImage>();

    public void SetItemManager(ItemManager manager)
    {
        if (itemManager != null)
        {
            itemManager.ItemAdded -= OnItemAdded;
            itemManager.ItemRemoved -= OnItemRemoved;
        }
        foreach (var image in itemImages.Values)
            Destroy(image.gameObject);
        itemImages.Clear();

        itemManager = manager;
        if (itemManager == null)
            return;

        itemManager.ItemAdded += OnItemAdded;
        itemManager.ItemRemoved += OnItemRemoved;
        foreach (var item in itemManager.GetItems())
            AddItemImage(item);
    }

    public ItemImage GetItemImage(Item item) => item != null && itemImages.TryGetValue(item, out var image) ? image : null;

    /// <summary>
    /// The image may be destroyed while the clip loads, so Unity's null check on it runs after the
    /// await.
    /// </summary>
    public async void PlaySound(ItemImage itemImage, string soundKey)
    {
        var clip = await assetLoader.LoadAudioClipAsync(soundKey);
        if (itemImage)
            itemImage.PlaySound(clip);
    }

    private void OnItemAdded(ObjectAddedEventArgs<Item> e) => AddItemImage(e.Added);

    private void OnItemRemoved(ObjectRemovedEventArgs<Item> e)
    {
        if (itemImages.Remove(e.Removed, out var image))
            Destroy(image.gameObject);
    }

    private async void AddItemImage(Item item)
    {
        var image = Instantiate(itemImagePrefab, transform);
        image.name = "Item " + item.Name;
        image.gameObject.SetActive(true);
        // The image is stored before its sprite loads. If the item is removed during the load, the
        // image is destroyed and the check after the await skips the sprite.
        itemImages[item] = image;
        image.SetItem(item);

        var sprite = await assetLoader.InstantiateSpriteAsync(item.TypeData.Image);
        if (image)
            image.SetSprite(sprite);
    }
}
