using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

/// <summary>
/// Renders a UI for a unit stats when they are the focus of mouse hover or mouse click events.
/// Typically used for the primary player-controllable unit.
/// </summary>
/// <remarks>
/// When the primary player-controllable unit changes, <see cref="SetUnit"/> assigns the new unit and refreshes the UI
/// for all assigned unit data.
///
/// When the primary player-controllable unit changes its health, we'll only need to update the UI via
/// <see cref="UpdateHealthBar"/>.
///
/// The action progress bar is redrawn via <see cref="UpdateActionProgressBar"/> on every world update.
/// </remarks>
public class UnitInfoPanel : MonoBehaviour
{
    [SerializeField]
    private AssetLoader assetLoader;

    [SerializeField]
    private string baseElementName;

    /// <summary>
    /// Unit being viewed.
    /// </summary>
    private Unit unit;

    private VisualElement portraitImage;

    private Coroutine updatePortraitCoroutine;

    private Label nameLabel;

    private VisualElement healthBarFill;

    private Label healthBarText;

    private VisualElement actionBarFill;

    private Label actionBarText;

    /// <summary>
    /// Represents the longest cooldown of any action known to the unit (in this case, the player because this UI panel only applies to the player).
    /// </summary>
    /// <remarks>
    /// It's often useful to clear this to 0 when the unit's action changes so we can recalculate an appropriate cooldown.
    /// </remarks>
    private float maximumCooldownSeconds;

    /// <summary>
    /// Sets the focus to a new Unit.
    /// </summary>
    public void SetUnit(Unit unit)
    {
        this.unit = unit;

        // Without a base element name the fields stay unset, and any later Update call will fail
        // on them.
        if (string.IsNullOrWhiteSpace(this.baseElementName))
        {
            Debug.LogWarning($"{nameof(UnitInfoPanel)} does not have a base element name defined.");
            return;
        }

        VisualElement baseElement = this.GetComponent<UIDocument>().rootVisualElement.Q<VisualElement>(this.baseElementName);
        this.portraitImage = baseElement.Q<VisualElement>("PortraitImage");
        this.nameLabel = baseElement.Q<Label>("NameLabel");
        this.healthBarFill = baseElement.Q<VisualElement>("HealthBarFill");
        this.healthBarText = baseElement.Q<Label>("HealthBarText");
        this.actionBarFill = baseElement.Q<VisualElement>("ActionBarFill");
        this.actionBarText = baseElement.Q<Label>("ActionBarText");
        this.UpdateAll();
    }

    /// <summary>
    /// Updates the UI with new information about the Unit.
    /// </summary>
    public void UpdateAll()
    {
        this.UpdateName();
        this.UpdatePortrait();
        this.UpdateHealthBar();
        this.UpdateActionProgressBar();
    }

    public void UpdateName()
    {
        this.nameLabel.text = this.unit?.Name ?? string.Empty;
    }

    public void UpdatePortrait()
    {
        // Stops any pending portrait load so a slower earlier load can't overwrite the new unit's
        // portrait.
        if (this.updatePortraitCoroutine != null)
        {
            this.StopCoroutine(this.updatePortraitCoroutine);
            this.updatePortraitCoroutine = null;
        }

        // Nobody is currently selected.
        if (this.unit == null)
        {
            // The cast selects the Texture2D overload so null clears the background image.
            this.portraitImage.style.backgroundImage = (Texture2D)null;
            return;
        }

        // Controlled player.
        if (this.unit.Character != null && this.unit.Character.IsPlayer)
        {
            // Player characters use a downloaded avatar keyed by character name; other units use
            // their type's sprite.
            this.updatePortraitCoroutine = this.StartCoroutine(this.LoadAvatarImage(this.unit.Character.Name));
            return;
        }

        this.updatePortraitCoroutine = this.StartCoroutine(this.LoadSpriteImage(this.unit.TypeData.ImageName));
    }

    public void UpdateHealthBar()
    {
        Debug.Log($"Updating health bar...");

        if (this.unit == null)
        {
            this.healthBarFill.style.width = 0.0f;
            this.healthBarText.text = string.Empty;
            return;
        }

        float health = this.unit.Health.HitPointPercentage;
        this.healthBarFill.style.width = Length.Percent(health * 100.0f);
        this.healthBarText.text = $"{this.unit.Health.HitPoints} / {this.unit.Health.MaxHitPoints} ({health * 100.0f:0}%)";
    }

    public void UpdateActionProgressBar()
    {
        if (this.unit == null)
        {
            this.actionBarFill.style.width = 0.0f;
            this.actionBarText.text = string.Empty;
            return;
        }

        float cooldown = (float)this.unit.Actions.CooldownTime.TotalSeconds;
        if (cooldown <= 0.0f)
        {
            this.actionBarFill.style.width = 0.0f;
            this.actionBarText.text = string.Empty;
            // Resetting to zero when idle lets the next action's cooldown set a fresh maximum.
            this.maximumCooldownSeconds = 0.0f;
            return;
        }

        // Check if we need to adjust the maximum seconds (we may have changed actions or attacked multiple times in succession).
        if (cooldown > this.maximumCooldownSeconds)
        {
            this.maximumCooldownSeconds = cooldown;
        }

        // Normalize time to a maximum of 100%.
        float normalizedCooldown = cooldown / this.maximumCooldownSeconds;
        this.actionBarFill.style.width = Length.Percent(normalizedCooldown * 100.0f);
        this.actionBarText.text = $"{cooldown:0.0} s";
    }

    private async Awaitable LoadAvatarImage(string characterName)
    {
        Unit unit = this.unit;
        // Reads the inline style width; the avatar is requested at that pixel size.
        float intendedWidth = this.portraitImage.style.width.value.value;
        Sprite sprite = await this.assetLoader.DownloadAvatarAsync(characterName, (int)intendedWidth);
        // Assigns after the end of the frame so the style change lands outside the current UI
        // update.
        await Awaitable.EndOfFrameAsync();
        // Stopping the coroutine does not end this method, so a load for an earlier unit ends
        // here.
        if (this.unit != unit)
            return;
        this.portraitImage.style.backgroundImage = Background.FromSprite(sprite);
    }

    private async Awaitable LoadSpriteImage(string spriteName)
    {
        Unit unit = this.unit;
        Sprite sprite = await this.assetLoader.FetchSpriteAsync(spriteName);
        await Awaitable.EndOfFrameAsync();
        if (this.unit != unit)
            return;
        this.portraitImage.style.backgroundImage = Background.FromSprite(sprite);
    }
}
