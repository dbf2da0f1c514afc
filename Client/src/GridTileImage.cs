/*
 * Shows one tile of the game grid and turns pointer actions on it into server commands. SetTile
 * stores the tile, places the object at the tile's position and names it; the other members, apart
 * from Name, read that stored tile, so it must run first. Selecting a walkable tile, or choosing
 * its Walk option, sends a Move command carrying the tile's id, and the tile is never left
 * selected.
 */
using UnityEngine;
using VoidKingdoms.Game;

/// <summary>
/// One grid tile in the scene; selecting it walks the control unit there.
/// </summary>
public class GridTileImage : MonoBehaviour, ISelectable
{
    private GridTile tile;

    public GridTile Tile => tile;
    public string Name => tile?.Name;
    public bool Highlighted { get; private set; }

    public void SetTile(GridTile gridTile)
    {
        tile = gridTile;
        transform.position = gridTile.Position.Convert();
        UpdateName();
    }

    /// <summary>
    /// The grid image manager calls this again when the grid reports a change at this tile, so the
    /// name follows a changed tile type.
    /// </summary>
    public void UpdateName() => name = $"Tile {tile.GridPosition.X},{tile.GridPosition.Z} {tile.TileType.Name}";

    public void OnHighlighted(SelectionEventArgs args) => Highlighted = true;

    public void OnUnhighlighted(SelectionEventArgs args) => Highlighted = false;

    public void OnSelecting(SelectionEventArgs args)
    {
        // A tile is never kept selected; clicking it only walks there.
        args.PreventSelection();
        if (tile.TileType.Walkable)
            _ = VKClient.SendCommand("Move", writer => tile.Id.Serialize(writer));
    }

    public void OnDeselecting(SelectionEventArgs args)
    {
    }

    public void PopulateContextMenuOptions(ContextMenuData menu)
    {
        var walk = GetPrimaryInteractionOption(menu);
        if (walk != null)
            menu.AddOption(walk);
    }

    public ContextMenuOption GetPrimaryInteractionOption(ContextMenuData menu)
    {
        if (!tile.TileType.Walkable)
            return null;

        return new ContextMenuOption("Walk", $"Walk to {tile.Name}", async () =>
        {
            await VKClient.SendCommand("Move", writer => tile.Id.Serialize(writer));
        });
    }
}
