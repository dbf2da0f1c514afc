/*
 * Tracks which selectable the mouse points at and which one is selected, and lets listeners veto
 * either change. On each focused frame with the pointer not over UI, HandleHighlighting raycasts
 * from the cursor and falls back to grid tiles. Highlight then notifies the old object, the new
 * object and HighlightChanged before storing the result and choosing a cursor texture.
 * HandleSelection selects the highlighted object when the Select button goes down, and Select runs
 * the same kind of veto chain for the selection. HighlightContext is shared with highlighted
 * objects and holds the cursor's world point and current target.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.EventSystems;
using VoidKingdoms.Game;

/// <summary>
/// Pairs an icon name with a texture; Highlight matches Name against the primary interaction
/// option's ActionIcon.
/// </summary>
[Serializable]
public class CursorTexture
{
    [SerializeField]
    public string Name;

    [SerializeField]
    public Texture2D Texture;
}

public class SelectionManager : Singleton<SelectionManager>
{
    [SerializeField]
    private List<CursorTexture> cursorTextures = new List<CursorTexture>();

    /// <summary>
    /// Reused every frame: HandleHighlighting writes the cursor's world point and target here, and
    /// its option list is cleared whenever the target changes.
    /// </summary>
    public ContextMenuData HighlightContext { get; } = new ContextMenuData(null, null);

    private ISelectable currentHighlighted;
    public ISelectable CurrentHighlighted => currentHighlighted;

    public event EventHandler<SelectionEventArgs> HighlightChanged;

    private ISelectable currentSelected;
    /// <summary>
    /// Assigning goes through Select, so callbacks and vetoes apply and a vetoed assignment leaves
    /// the value unchanged.
    /// </summary>
    public ISelectable CurrentSelected { get => currentSelected; set => Select(value); }

    public event EventHandler<SelectionEventArgs> SelectChanged;

    private int selectableLayerMask;

    /// <summary>
    /// The horizontal plane at y = 0, used to find a tile when the ray hits nothing on the
    /// Selectable layer.
    /// </summary>
    private readonly Plane gridPlane = new Plane(Vector3.up, 0);

    [SerializeField]
    private GridTileImageManager gridTileImageManager;

    private void Start()
    {
        // Raycasts in HandleHighlighting only consider colliders on this layer.
        selectableLayerMask = LayerMask.GetMask("Selectable");
    }

    // Update is called once per frame
    void Update()
    {
        // While the pointer is over UI or the window is unfocused, the highlight is cleared and
        // clicks are not turned into selections.
        if (EventSystem.current.IsPointerOverGameObject() || !Application.isFocused)
        {
            Highlight(null);
            return;
        }

        HandleHighlighting();
        HandleSelection();
    }

    private void HandleHighlighting()
    {
        Ray screenToWorldRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        ISelectable newHighlighted = null;

        // A hit prefers a selectable on the hit object, then one on a parent, then the tile under
        // the point if the object is named Terrain; other hits highlight nothing but still record
        // the point.
        if (Physics.Raycast(screenToWorldRay, out RaycastHit raycastHit, Mathf.Infinity, selectableLayerMask))
        {
            Transform hitTransform = raycastHit.transform;

            if (hitTransform.TryGetComponent<ISelectable>(out ISelectable hitSelectable))
            {
                // We got a direct hit!
                newHighlighted = hitSelectable;
            }
            else
            {
                ISelectable parentSelectable = hitTransform.gameObject.GetComponentInParent<ISelectable>();
                if (parentSelectable != null)
                {
                    newHighlighted = parentSelectable;
                }
                else if (hitTransform.name == "Terrain")
                {
                    newHighlighted = HighlightTile(raycastHit.point);
                }
            }

            HighlightContext.ReferencePosition = raycastHit.point;
        }
        else if (gridPlane.Raycast(screenToWorldRay, out float enter))
        {
            Vector3 planePoint = screenToWorldRay.GetPoint(enter);

            newHighlighted = HighlightTile(planePoint);

            HighlightContext.ReferencePosition = planePoint;
        }
        else
        {
            // Unhighlight
            newHighlighted = null;
        }


        Highlight(newHighlighted);

        // Options built for the previous target are dropped once the target changes; Target still
        // holds last frame's value here, before it is overwritten below.
        if (HighlightContext.Target != this.currentHighlighted)
        {
            HighlightContext.Options.Clear();
        }
        HighlightContext.Target = this.currentHighlighted;
    }

    /// <summary>
    /// Returns null when no grid is set; otherwise it finds the tile at the point and returns that
    /// tile's image, which serves as the highlight.
    /// </summary>
    private GridTileImage HighlightTile(Vector3 worldPosition)
    {
        if (gridTileImageManager.Grid == null)
        {
            return null;
        }

        GridTile gridTile = gridTileImageManager.Grid.GetTile(Vector3ExtensionMethods.Convert(worldPosition));

        return gridTileImageManager.GetTileImage(gridTile);
    }

    private void HandleSelection()
    {
        if (Input.GetButtonDown("Select"))
        {
            Select(CurrentHighlighted);
        }
    }

    /// <summary>
    /// Returns true when the highlight is unchanged or updated, and false when a callback vetoed
    /// it. The order is the old object's OnUnhighlighted, the new object's OnHighlighted, then
    /// HighlightChanged. Each step checks the shared event args, so a veto at any step stops the
    /// rest and leaves the stored highlight as it was, although the earlier callbacks have already
    /// run.
    /// </summary>
    private bool Highlight(ISelectable newHighlighted)
    {
        if (newHighlighted == CurrentHighlighted)
        {
            return true;
        }
        
        ISelectable currentHighlighted = CurrentHighlighted;
        SelectionEventArgs selectionEventArgs = new SelectionEventArgs(currentHighlighted, newHighlighted);

        currentHighlighted?.OnUnhighlighted(selectionEventArgs);
        if (!selectionEventArgs.SelectObject)
        {
            return false;
        }

        newHighlighted?.OnHighlighted(selectionEventArgs);
        if (!selectionEventArgs.SelectObject)
        {
            return false;
        }

        HighlightChanged?.Invoke(this, selectionEventArgs);
        if (!selectionEventArgs.SelectObject)
        {
            return false;
        }

        this.currentHighlighted = newHighlighted;

        // The cursor shows the texture whose Name equals the primary option's ActionIcon; with no
        // match the default cursor is restored. The hotspot is the texture's top-left corner.
        ContextMenuOption primaryInteractionOption = this.currentHighlighted?.GetPrimaryInteractionOption(HighlightContext);
        var primaryInteractionTexture = cursorTextures.FirstOrDefault(t => t.Name == primaryInteractionOption?.ActionIcon);
        if (primaryInteractionTexture != null)
        {
            Cursor.SetCursor(primaryInteractionTexture.Texture, Vector2.zero, CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

            return true;
    }

    /// <summary>
    /// Returns false if a callback vetoes. When the target differs, the old object's OnDeselecting
    /// runs first and SelectChanged runs last. Reselecting the same object skips both but still
    /// calls OnSelecting on it. Passing null clears the selection.
    /// </summary>
    public bool Select(ISelectable newSelected)
    {
        ISelectable currentSelected = CurrentSelected;
        SelectionEventArgs selectionEventArgs = new SelectionEventArgs(currentSelected, newSelected);

        if (newSelected != currentSelected)
        {
            currentSelected?.OnDeselecting(selectionEventArgs);

            if (!selectionEventArgs.SelectObject)
            {
                return false;
            }
        }

        newSelected?.OnSelecting(selectionEventArgs);

        if (!selectionEventArgs.SelectObject)
        {
            return false;
        }

        if (newSelected != currentSelected)
        {
            SelectChanged?.Invoke(this, selectionEventArgs);
        }

        if (!selectionEventArgs.SelectObject)
        {
            return false;
        }

        // Stored only after every callback has allowed it.
        this.currentSelected = newSelected;

        return true;
    }

    public void Deselect()
    {
        Select(null);
    }
}
