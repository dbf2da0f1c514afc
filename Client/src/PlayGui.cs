using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms;
using VoidKingdoms.Game;
using VoidKingdoms.Net;
using VoidKingdoms.Net.Commands;
using VoidKingdoms.Net.Events;

/// <summary>
/// User interface shown during gameplay.
/// </summary>
public class PlayGui : SingletonGui<PlayGui>
{
    /// <summary>
    /// Sound effect played when the Game UI opens.
    /// </summary>
    [SerializeField]
    private AudioClip openSound;

    [SerializeField]
    private AssetLoader assetLoader;

    /// <summary>
    /// Player-controlled <see cref="Unit"/> currently being viewed.
    /// </summary>
    private Unit activeUnit;

    /// <summary>
    /// Indicates the local player's unit is currently dead.
    /// </summary>
    private bool isDead;

    /// <summary>
    /// Contains a menu shown upon death.
    /// </summary>
    private VisualElement respawnMenu;

    /// <summary>
    /// Button that requests a respawn.
    /// </summary>
    private Button respawnButton;

    /// <summary>
    /// Red overlay that flashes when taking damage.
    /// </summary>
    private VisualElement damageFlash;

    /// <summary>
    /// Opens or closes the inventory menu.
    /// </summary>
    private AudioButton inventoryButton;

    private AudioButton settingsButton;

    [SerializeField]
    private UnitInfoPanel playerInfoPanel;

    /// <summary>
    /// When set to true, the player will automatically retaliate when attacked.
    /// </summary>
    private Toggle toggleAutoretaliate;

    /// <summary>
    /// Used to start/stop a damage flash effect on the screen.
    /// </summary>
    private Coroutine damageFlashCoroutine;

    private static readonly IReadOnlyList<string> knownTags = new string[] { "examine", "interact-success", "interact-fail", "attack-result" };

    public Unit ActiveUnit
    {
        get { return this.activeUnit; }
    }

    public bool AutoRetaliateEnabled
    {
        get { return this.toggleAutoretaliate.value; }
    }

    /// <summary>
    /// Unity calls this method when the object becomes enabled and active.
    /// https://docs.unity3d.com/ScriptReference/UIElements.UIDocument.html
    /// </summary>
    private void OnEnable()
    {
        // Create the message list, which is out-of-band of the universal GUI element tree.
        VisualElement messageRoot = this.Q<VisualElement>("MessageList");
        // The message list is handed to the shared MessageManager, which owns it from here.
        Singleton<Gui>.Instance.MessageManager.SetMessageList(messageRoot);

        // Hide the damage flash effect.
        this.damageFlash = this.Q<VisualElement>("DamageFlash");
        this.damageFlash.style.opacity = 0.0f;
        this.damageFlash.style.display = DisplayStyle.None;

        // Configure the respawn menu.
        this.respawnMenu = this.Q<VisualElement>("RespawnMenu");
        this.respawnMenu.style.display = DisplayStyle.None;
        this.respawnButton = this.Q<Button>("RespawnButton");
        this.respawnButton.RegisterCallback<ClickEvent>(async click => await VKClient.SendCommand("Respawn"));

        // Configure the menu buttons.
        this.inventoryButton = this.Q<AudioButton>("InventoryButton");
        this.inventoryButton.RegisterCallback<ClickEvent>(click => MenuBase<InventoryMenuGui>.Toggle());

        this.settingsButton = this.Q<AudioButton>("SettingsButton");
        this.settingsButton.RegisterCallback<ClickEvent>(click => this.OnEscape());

        // Reapplies the current unit each enable, since the panel re-queries its UI elements in
        // SetUnit.
        this.playerInfoPanel.SetUnit(this.activeUnit);
        this.activeUnit?.GetComponent<PlayerCharacter>();

        this.toggleAutoretaliate = this.Q<Toggle>("ToggleAutoretaliate");
        // Stored as 1 or 0 in PlayerPrefs under "auto-retaliate"; anything other than 1 reads as
        // disabled.
        this.toggleAutoretaliate.value = PlayerPrefs.GetInt("auto-retaliate", 0) == 1;
        this.toggleAutoretaliate.RegisterValueChangedCallback(change =>
        {
            string message;

            if (change.newValue)
            {
                message = $"Auto-Retaliate enabled. {this.activeUnit} will now automatically respond to attacks.";
            }
            else
            {
                message = $"Auto-Retaliate disabled. {this.activeUnit} will no longer automatically respond to attacks.";
            }

            Gui.AddMessage(message, "examine");
            
            PlayerPrefs.SetInt("auto-retaliate", change.newValue ? 1 : 0);
        });

        this.UpdateRespawnMenu();
        Gui.PlaySound(this.openSound, 0.1f);
    }

    public override void OnEscape()
    {
        // Other menus close first so that only the quit menu remains visible.
        Gui.CloseAllMenus();
        SingletonGui<PlayGui>.Hide();
        SingletonGui<QuitGui>.Show();
    }

    /// <summary>
    /// Updates the respawn menu UI element to indicate whether the player-controlled <see cref="Unit"/> is dead.
    /// </summary>
    private void UpdateRespawnMenu()
    {
        // With no active unit the menu stays hidden, so a cleared unit never shows the respawn
        // prompt.
        this.respawnMenu.style.display = (this.activeUnit?.IsAlive ?? true) ? DisplayStyle.None : DisplayStyle.Flex;
    }

    /// <summary>
    /// Clears the active unit.
    /// </summary>
    public void ClearActiveUnit()
    {
        SetActiveUnit(null);
    }

    /// <summary>
    /// Sets the active/controllable <see cref="Unit"/>.
    /// </summary>
    /// <param name="unitImage">
    /// An <see cref="UnitImage"/> defining the active/controllable <see cref="Unit"/>.
    /// </param>
    public void SetActiveUnit(UnitImage unitImage)
    {
        // Unsubscribe from events if a previous activeUnit was defined;
        if (this.activeUnit != null)
        {
            UnregisterEventListeners(this.activeUnit);
        }

        // Set the active unit.
        if (unitImage != null)
        {
            this.activeUnit = unitImage.Unit;
        }
        else
        {
            this.activeUnit = null;
        }

        // Subscribe to new activeUnit events.
        if (this.activeUnit != null)
        {
            RegisterEventListeners(this.activeUnit);
        }

        // Point the camera at the new unit.
        if (unitImage != null)
        {
            // activeUnit is non-null here because it was just taken from a non-null unitImage.
            Debug.Log($"Setting Camera to track Unit ID {this.activeUnit.Id}");
            CameraController camera = Camera.main.GetComponent<CameraController>();
            camera.SetFollowTarget(unitImage.gameObject);
            camera.SetPosition(unitImage.transform.position);
        }

        this.playerInfoPanel.SetUnit(this.activeUnit);
        this.UpdateRespawnMenu();
    }

    public void ApplyDamageFlash(float intensity, float fadeRate)
    {
        // While dead the full overlay is held at opacity 1, so a new flash would otherwise fade it
        // away.
        if (this.isDead)
        {
            return;
        }

        // Clear existing damage flash, if any.
        ClearDamageFlash();

        // StartCoroutine fails on an inactive object, so the flash is skipped while the GUI is
        // hidden.
        if (this.gameObject.activeInHierarchy)
        {
            this.damageFlashCoroutine = StartCoroutine(DamageFlash(intensity, fadeRate));
        }
    }

    private IEnumerator DamageFlash(float intensity, float fadeRate)
    {
        this.damageFlash.style.display = DisplayStyle.Flex;

        // Intensity above 1 keeps the overlay fully opaque until it decays below 1; a fadeRate of
        // zero or less never ends the loop.
        while (intensity > 0.0f)
        {
            this.damageFlash.style.opacity = Mathf.Clamp(intensity, 0.0f, 1.0f);
            intensity -= fadeRate * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Reached only when the fade completes; ClearDamageFlash handles an interrupted flash.
        this.damageFlash.style.display = DisplayStyle.None;
    }

    private void ClearDamageFlash()
    {
        if (this.damageFlashCoroutine != null)
        {
            StopCoroutine(this.damageFlashCoroutine);
            this.damageFlashCoroutine = null;
        }

        this.damageFlash.style.opacity = 0.0f;
        this.damageFlash.style.display = DisplayStyle.None;
    }

    private void RegisterEventListeners(Unit unit)
    {
        if (unit == null)
        {
            return;
        }

        // Client-wide events are subscribed per active unit, so they must be paired with the
        // unsubscribe below to avoid duplicate handlers.
        VKClient.Client.WorldUpdated += OnWorldUpdated;
        VKClient.Client.NetEventReceived += OnClientNetEvent;
        unit.Health.HitPointsChanged += OnUnitHitPointsChanged;
    }

    private void UnregisterEventListeners(Unit unit)
    {
        if (unit == null)
        {
            return;
        }

        VKClient.Client.WorldUpdated -= OnWorldUpdated;
        VKClient.Client.NetEventReceived -= OnClientNetEvent;
        unit.Health.HitPointsChanged -= OnUnitHitPointsChanged;
    }

    /// <summary>
    /// Event handler for <see cref="VKClient.Client.WorldUpdated"/>.
    /// </summary>
    private void OnWorldUpdated(WorldUpdate update)
    {
        if (this.activeUnit == null)
        {
            return;
        }

        // Show the full damage overlay while the ActiveUnit is dead.
        if (!this.activeUnit.IsAlive && !this.isDead)
        {
            ClearDamageFlash();
            this.damageFlash.style.opacity = 1.0f;
            this.damageFlash.style.display = DisplayStyle.Flex;
            this.isDead = true;
        }
        else if (this.activeUnit.IsAlive && this.isDead)
        {
            ClearDamageFlash();
            this.damageFlash.style.opacity = 0.0f;
            this.damageFlash.style.display = DisplayStyle.None;
            this.isDead = false;
        }

        this.playerInfoPanel.UpdateActionProgressBar();
    }

    private void OnClientNetEvent(GameEvent netEvent)
    {
        if (netEvent is AttackResult attackResult)
        {
            // Add a message.
            string messageTag = "attack-result";
            // Tags are space-separated and cumulative, so one result can carry several classes
            // such as incoming-attack and attack-hit.
            if (attackResult.Target == this.activeUnit)
            {
                messageTag += " incoming-attack";
            }

            if (attackResult.Attacker == this.activeUnit)
            {
                messageTag += " outgoing-attack";
            }

            if (attackResult.IsMiss)
            {
                messageTag += " attack-miss";
            }

            if (attackResult.IsHit)
            {
                messageTag += " attack-hit";
            }

            if (attackResult.IsBlocked)
            {
                messageTag += " attack-blocked";
            }

            if (attackResult.IsOutOfRange)
            {
                messageTag += " attack-out-of-range";
            }

            if (attackResult.IsKill)
            {
                messageTag += " attack-kill";
            }

            Gui.AddMessage(attackResult.ToString(), messageTag);

            // If we are being attacked, automatically retaliate.
            Unit attackedBy = attackResult.Attacker;
            // Retaliation and the flash key off the control unit from VKClient, not activeUnit,
            // while the attack check reads activeUnit's current action.
            if (attackResult.Target == VKClient.GetControlUnit())
            {
                // Skips sending Attack while the active unit is already attacking, so repeated
                // hits don't resend the command.
                if (this.AutoRetaliateEnabled && !(this.activeUnit.Actions.Current is UnitAttackAction))
                {
                    VKClient.SendCommand("Attack", attackedBy.Id.Serialize);
                }

                // Apply damage flash effect is we are actually taking damage.
                if (attackResult.IsHit)
                {
                    float healthPercentage = attackResult.Target.Health.HitPointPercentage;
                    float startingIntensity = 1.0f - healthPercentage;
                    // Damage is doubled relative to max hit points, e.g. 10 damage of 100 max
                    // gives 0.2 intensity.
                    float damageRatio = (float)attackResult.DamageValue / attackResult.Target.Health.MaxHitPoints * 2.0f;
                    // Intensity is the larger of the doubled damage ratio, the missing-health
                    // share and 0.1, so a hit always flashes; e.g. at 30% health,
                    // startingIntensity is 0.7.
                    float intensity = Mathf.Max(damageRatio, startingIntensity, 0.1f);
                    // Fade rate follows remaining health, clamped to 0.1..1.0, so a badly hurt
                    // unit's flash lingers longer; at 30% health it fades 0.3 per second.
                    this.ApplyDamageFlash(intensity, Mathf.Clamp(healthPercentage, 0.1f, 1.0f));
                }
            }
        }
    }

    private void OnUnitHitPointsChanged(int oldHitPoints, int hitPoints)
    {
        this.playerInfoPanel.UpdateHealthBar();
        this.UpdateRespawnMenu();
    }
}
