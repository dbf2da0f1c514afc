/*
 * Shows one item in the world and follows it. SetItem subscribes to the item's ghost status, and
 * each frame Update moves the object to the item's position and refreshes its name, so SetItem
 * must run before the first Update. Selecting it, or choosing its primary option, asks the server
 * for the control unit to Take the item, and the context menu adds Examine as well.
 */
using UnityEngine;
using VoidKingdoms.Game;

/// <summary>
/// An item lying in the world; selecting it takes it. It shows only while the item is ghosted
/// (seen), as a unit image does.
/// </summary>
public class ItemImage : MonoBehaviour, ISelectable
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private AudioSource audioSource;

    private Item item;

    public Item Item => item;
    public string Name => item?.Name;

    public void SetItem(Item newItem)
    {
        // Unsubscribing from the previous item stops its ghost changes from toggling this object
        // once it shows another item.
        if (item != null)
            item.GhostStatusChanged -= OnGhostStatusChanged;
        item = newItem;
        item.GhostStatusChanged += OnGhostStatusChanged;
        transform.position = item.Position.Convert();
    }

    /// <summary>
    /// The object is hidden while the item is not ghosted, and deactivating it also stops Update
    /// from running.
    /// </summary>
    private void OnGhostStatusChanged() => gameObject.SetActive(item.Ghosted);

    public void SetSprite(Sprite sprite) => spriteRenderer.sprite = sprite;

    public void PlaySound(AudioClip audioClip)
    {
        if (audioSource)
            audioSource.PlayOneShot(audioClip);
    }

    private void Update()
    {
        transform.position = item.Position.Convert();
        name = "Item " + item.Name;
    }

    public void OnHighlighted(SelectionEventArgs args)
    {
    }

    public void OnUnhighlighted(SelectionEventArgs args)
    {
    }

    public void OnSelecting(SelectionEventArgs args)
    {
        args.PreventSelection();
        _ = VKClient.SendUnitInteraction(item.Id, "Take");
    }

    public void OnDeselecting(SelectionEventArgs args)
    {
    }

    public void PopulateContextMenuOptions(ContextMenuData menu)
    {
        menu.AddOption(GetPrimaryInteractionOption(menu));
        menu.AddOption(new ContextMenuOption("Examine", $"Examine {item.Name}", async () =>
        {
            await VKClient.SendUnitCommand("Examine", writer => item.Id.Serialize(writer));
        }));
    }

    public ContextMenuOption GetPrimaryInteractionOption(ContextMenuData menu)
    {
        return new ContextMenuOption("Take", $"Take {item.Name}", async () =>
        {
            await VKClient.SendUnitInteraction(item.Id, "Take");
        });
    }
}
