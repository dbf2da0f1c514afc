using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms;
using VoidKingdoms.Game;

/// <summary>
/// User interface for the tooltips that can be seen by the players
/// </summary>
public class TooltipGui : SingletonGui<TooltipGui>
{
    private VisualElement tooltipContainer;

    private Label tooltipLabel;

    private ContextMenuOption currentAction;

    private Vector2 currentMousePosition;

    private Vector2 lastMousePosition;

    private float restTime;

    /// <summary>
    /// Unity calls this method when the object becomes enabled and active.
    /// https://docs.unity3d.com/ScriptReference/UIElements.UIDocument.html
    /// </summary>
    private void OnEnable()
    {
        this.tooltipContainer = this.Q<VisualElement>("TooltipContainer");
        this.tooltipLabel = this.Q<Label>("TooltipLabel");

        SelectionManager.Instance.HighlightChanged += OnHighlightChanged;
        HideTooltip();
    }

    /// <summary>
    /// This function is called when the behaviour becomes disabled or inactive.
    /// </summary>
    void OnDisable()
    {
        // Pairs with the subscribe in OnEnable so a disabled tooltip doesn't keep receiving
        // highlight changes.
        SelectionManager.Instance.HighlightChanged -= OnHighlightChanged;
    }

    private void Update()
    {
        this.currentMousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        // Input uses a bottom-left origin and UI Toolkit a top-left one, so y is flipped, e.g.
        // mouse y 100 on a 1080 screen becomes 980.
        this.tooltipContainer.transform.position = new Vector2(this.currentMousePosition.x, Screen.height - this.currentMousePosition.y);

        // Any mouse movement or lack of an action hides the tooltip and restarts the rest timer.
        if (this.currentMousePosition != this.lastMousePosition || this.currentAction == null)
        {
            HideTooltip();
            this.restTime = 0.0f;
            this.lastMousePosition = this.currentMousePosition;
        }
        else if (this.restTime > 0.25f && this.currentAction != null)
        {
            this.ShowTooltip();
        }
        else
        {
            this.restTime += Time.deltaTime;
        }
    }

    private void HideTooltip()
    {
        this.tooltipContainer.style.display = DisplayStyle.None;
        this.tooltipLabel.text = string.Empty;
    }

    private void ShowTooltip()
    {
        this.tooltipLabel.text = this.currentAction?.Label ?? "(null)";
        this.tooltipContainer.style.display = DisplayStyle.Flex;
    }

    public override void OnEscape()
    {
    }

    /// <summary>
    /// Event handler for <see cref="SelectionManager.HighlightChanged"/>.
    /// </summary>
    private void OnHighlightChanged(object sender, SelectionEventArgs e)
    {
        ISelectable highlight = e.NewSelection;
        // A null highlight clears the action, which hides the tooltip on the next Update.
        this.currentAction = highlight?.GetPrimaryInteractionOption(SelectionManager.Instance.HighlightContext);
    }
}
