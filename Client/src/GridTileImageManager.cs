/*
 * Builds and owns one GridTileImage child per tile of the grid it is given. It renames a tile's
 * image when the grid reports an object change at that tile's position. SetGrid replaces
 * everything: it unsubscribes from the old grid and destroys the old images, and a null grid
 * leaves the manager empty.
 */
using System.Collections.Generic;
using UnityEngine;
using VoidKingdoms.Game;

/// <summary>
/// Keeps one tile image per tile of the current grid.
/// </summary>
public class GridTileImageManager : MonoBehaviour
{
    private Grid grid;
    private readonly Dictionary<GridTile, GridTileImage> tileImages = new Dictionary<GridTile, GridTileImage>();

    public Grid Grid => grid;

    public void SetGrid(Grid newGrid)
    {
        // Unsubscribing before the switch keeps the old grid from calling into this manager after
        // its images are gone.
        if (grid != null)
            grid.OnGridObjectChanged -= OnGridObjectChanged;
        foreach (var image in tileImages.Values)
            Destroy(image.gameObject);
        tileImages.Clear();

        grid = newGrid;
        if (grid == null)
            return;

        grid.OnGridObjectChanged += OnGridObjectChanged;
        foreach (var tile in grid.GetTiles())
        {
            var image = new GameObject("Tile").AddComponent<GridTileImage>();
            image.transform.parent = transform;
            image.SetTile(tile);
            tileImages[tile] = image;
        }
    }

    public GridTileImage GetTileImage(GridTile tile) => tile != null && tileImages.TryGetValue(tile, out var image) ? image : null;

    private void OnGridObjectChanged(object sender, OnGridObjectChangedEventArgs e)
        => GetTileImage(grid.GetTile(e.GridPosition))?.UpdateName();
}
