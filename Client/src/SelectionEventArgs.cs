/// <summary>
/// Carries the previous and new selectable through highlight and selection callbacks; any handler
/// can call PreventSelection to veto the change, which SelectObject then reports as false.
/// </summary>
public class SelectionEventArgs
{
    public readonly ISelectable PreviousSelection;
    public readonly ISelectable NewSelection;
    public bool SelectObject => selectObject;
    private bool selectObject = true;

    public SelectionEventArgs(ISelectable previousSelection, ISelectable newSelection)
    {
        PreviousSelection = previousSelection;
        NewSelection = newSelection;
    }

    public void PreventSelection()
    {
        selectObject = false;
    }
}
