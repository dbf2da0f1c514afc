/// <summary>
/// Something in the world or in a window that the pointer can highlight, select and open a
/// context menu on.
/// </summary>
public interface ISelectable
{
    string Name { get; }

    void OnHighlighted(SelectionEventArgs args);
    void OnUnhighlighted(SelectionEventArgs args);
    void OnSelecting(SelectionEventArgs args);
    void OnDeselecting(SelectionEventArgs args);
    void PopulateContextMenuOptions(ContextMenuData menu);
    ContextMenuOption GetPrimaryInteractionOption(ContextMenuData menu);
}
