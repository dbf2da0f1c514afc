/*
 * Shows one tile feature at the feature's position, which SetTileFeature sets once, and turns
 * pointer actions into interaction requests. Selecting it, or its primary context option, asks the
 * server for the control unit to perform the interaction named after Portal.Activate on the
 * feature. Examine is sent as a unit command with the feature's id, and the feature is never left
 * selected.
 */
using UnityEngine;
using VoidKingdoms.Game;

/// <summary>
/// A tile feature in the world; selecting it activates it.
/// </summary>
public class TileFeatureImage : MonoBehaviour, ISelectable
{
    [SerializeField] private AudioSource audioSource;

    private TileFeature tileFeature;

    public TileFeature TileFeature => tileFeature;
    public string Name => tileFeature?.Name;

    public void SetTileFeature(TileFeature feature)
    {
        tileFeature = feature;
        transform.position = feature.Position.Convert();
    }

    public void PlaySound(AudioClip audioClip)
    {
        if (audioSource)
            audioSource.PlayOneShot(audioClip);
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
        // nameof yields the method name as text, so the request names Activate whatever the
        // feature's own type is.
        _ = VKClient.SendUnitInteraction(tileFeature.Id, nameof(Portal.Activate));
    }

    public void OnDeselecting(SelectionEventArgs args)
    {
    }

    public void PopulateContextMenuOptions(ContextMenuData menu)
    {
        menu.AddOption(GetPrimaryInteractionOption(menu));
        menu.AddOption(new ContextMenuOption("Examine", $"Examine {tileFeature.Name}", async () =>
        {
            await VKClient.SendUnitCommand("Examine", writer => tileFeature.Id.Serialize(writer));
        }));
    }

    public ContextMenuOption GetPrimaryInteractionOption(ContextMenuData menu)
    {
        return new ContextMenuOption("Activate", $"Use {tileFeature.Name}", async () =>
        {
            await VKClient.SendUnitInteraction(tileFeature.Id, nameof(Portal.Activate));
        });
    }
}
