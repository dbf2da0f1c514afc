/*
 * Shows the controlled unit's inventory in a draggable window that remembers where it was placed.
 * OnEnable finds the InventoryElement, attaches a DragAndDropManipulator whose PositionChanged
 * event stores each new position in memory and in PlayerPrefs, and restores a saved position.
 * OnOpen subscribes to control-unit changes and binds the current unit's inventory through
 * SetInventory, which moves the Updated subscription from the old inventory to the new one.
 * OnClosed undoes both. Update clamps the window again whenever the screen size changes.
 */
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

public class InventoryMenuGui : MenuBase<InventoryMenuGui>
{
	#region Serialized fields

	[SerializeField] private AudioClip openSound;
	[SerializeField] private AudioClip closeSound;
	[SerializeField] private AssetLoader assetLoader;

	#endregion

	#region Fields

	private InventoryElement inventoryElement;
	private UnitInventory currentInventory;
	private DragAndDropManipulator dragAndDropManipulator;
	private Vector2Int lastScreenSize;
	private Vector2? lastWindowPosition;

	#endregion

	#region Unity event functions

	private void OnEnable()
	{
		// Dragging
		inventoryElement = GetComponent<UIDocument>().rootVisualElement.Q<InventoryElement>();
		dragAndDropManipulator = new DragAndDropManipulator(inventoryElement);
		// Each drag writes the position both to memory and to PlayerPrefs, so the placement
		// survives a restart of the game.
		dragAndDropManipulator.PositionChanged += (newPosition) =>
		{
			lastWindowPosition = newPosition;
			PlayerPrefs.SetFloat("GUI_Inventory_X", newPosition.x);
			PlayerPrefs.SetFloat("GUI_Inventory_Y", newPosition.y);
		};

		lastScreenSize = new Vector2Int(Screen.width, Screen.height);

		// Load last window position
		if (!lastWindowPosition.HasValue && PlayerPrefs.HasKey("GUI_Inventory_X"))
		{
			// PlayerPrefs is only read when no position is held in memory, so re-enabling the
			// object keeps the latest in-memory value; if only the X key exists, GetFloat returns
			// 0 for Y.
			lastWindowPosition = new Vector2(PlayerPrefs.GetFloat("GUI_Inventory_X"), PlayerPrefs.GetFloat("GUI_Inventory_Y"));
		}

		if (lastWindowPosition.HasValue)
		{
			inventoryElement.transform.position = lastWindowPosition.Value;
			// A position saved on a larger screen may lie outside the current one, so the restored
			// position is passed through EnforceBoundaries.
			dragAndDropManipulator.EnforceBoundaries();
		}
	}

	#endregion

	#region MenuBase

	protected override void OnOpen(System.IO.BinaryReader reader, MagnaliumEngine.Data.SerializationContext ctx)
	{
		VKClient.Client.ControlUnitChanged += OnControlUnitChanged;
		// Called once by hand with no previous id so the window shows the current control unit's
		// inventory at once rather than waiting for the next change.
		OnControlUnitChanged(null, VKClient.ControlUnitId);

		Gui.PlaySound(openSound, 0.2f);
	}

	protected override void OnClosed()
	{
		VKClient.Client.ControlUnitChanged -= OnControlUnitChanged;
		// Lets go of the inventory's updates; OnOpen takes the control unit's inventory again.
		SetInventory(null);

		Gui.PlaySound(closeSound, 0.2f);
	}

	private void OnControlUnitChanged(EntityId? previousControlUnitId, EntityId? controlUnitId)
	{
		Unit controlUnit = VKClient.GetControlUnit();
		// With no control unit this binds null, which leaves the window with no inventory.
		SetInventory(controlUnit?.Inventory);
	}

	#endregion

	#region Methods

	/// <summary>
	/// The old inventory is unsubscribed before the new one is subscribed, so only the bound
	/// inventory drives refreshes. Binding the same inventory again removes and re-adds the handler
	/// without doubling it.
	/// </summary>
	private void SetInventory(UnitInventory unitInventory)
	{
		// Remove listener from the current inventory
		if (currentInventory != null)
		{
			currentInventory.Updated -= OnInventoryUpdated;
		}

		// Set the new inventory and register to listen to updates
		currentInventory = unitInventory;
		if (currentInventory != null)
		{
			currentInventory.Updated += OnInventoryUpdated;
		}

		// Set and update the inventory UI
		inventoryElement.SetInventory(currentInventory, assetLoader);
	}

	private void OnInventoryUpdated()
	{
		inventoryElement.Update(assetLoader);
	}

	private void Update()
	{
		// The screen size is polled every frame because nothing here is notified of a resize;
		// boundaries are enforced only on a change.
		if (Screen.width != lastScreenSize.x || Screen.height != lastScreenSize.y)
		{
			lastScreenSize = new Vector2Int(Screen.width, Screen.height);
			dragAndDropManipulator.EnforceBoundaries();
		}
	}

	#endregion
}
