/*
 * Draws one item stack as an icon with a quantity label and supplies its right-click context menu.
 * SetItem binds the item, starts loading its sprite through the AssetLoader, refreshes the label
 * and hooks a right-click handler on the icon. That handler builds a ContextMenuData at the unit's
 * position, fills it through PopulateContextMenuOptions and opens a ContextMenu. Each option sends
 * a unit command or interaction to the server through VKClient when chosen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

/// <summary>
/// Represents a single stack of items in the inventory.
/// </summary>
[UxmlElement]
public partial class ItemElement : VisualElement, ISelectable
{
	#region Properties

	public Item Item { get; private set; }
	public string Name => Item.Name;
	public VisualElement ImageIcon { get; private set; }
	public Label QuantityLabel { get; private set; }

	#endregion

	#region Fields

	private AssetLoader assetLoader;

	#endregion

	#region Constructors

	public ItemElement()
	{
		ImageIcon = new VisualElement
		{
			name = "ImageIcon"
		};
		hierarchy.Add(ImageIcon);

		// The label ignores picking so pointer events pass through it to the elements beneath.
		QuantityLabel = new Label
		{
			name = "QuantityLabel",
			text = "69",
			pickingMode = PickingMode.Ignore
		};
		hierarchy.Add(QuantityLabel);
	}

	#endregion

	#region Methods

	public void SetItem(AssetLoader assetLoader, Unit unit, Item item)
	{
		this.assetLoader = assetLoader;

		Item = item;

		// Fetch the sprite
		assetLoader.StartCoroutine(LoadImageAsync());

		Update();

		ImageIcon.RegisterCallback<MouseDownEvent>((click) =>
		{
			// Button 1 is the right mouse button; other clicks are ignored.
			if (click.button != 1) return;

			Debug.Log("Opening context menu...");
			// The menu is placed at the unit's position, not at the item's screen position.
			ContextMenuData menuData = new ContextMenuData(unit.Position.Convert(), this);
			PopulateContextMenuOptions(menuData);
			ContextMenu menu = ContextMenu.Open();
			menu.DisplayContextMenu(menuData);
		}, TrickleDown.NoTrickleDown);
	}

	public void Update()
	{
		// A single item shows no number. For example, 1 gives an empty label and 12 gives "12".
		QuantityLabel.text = (Item.Quantity == 1) ? string.Empty : Item.Quantity.ToString();
	}

	private async Awaitable LoadImageAsync()
	{
		Sprite sprite = await assetLoader.FetchSpriteAsync(Item.TypeData.Image);
		ImageIcon.style.backgroundImage = new StyleBackground(sprite);
	}

	/// <summary>
	/// Both component lookups report that no component exists.
	/// </summary>
	public T GetComponent<T>()
	{
		return default;
	}

	public bool TryGetComponent<T>(out T component)
	{
		component = default;
		return false;
	}
	#endregion

	#region ISelectable

	public void OnHighlighted(SelectionEventArgs args) { }
	public void OnUnhighlighted(SelectionEventArgs args) { }
	public void OnSelecting(SelectionEventArgs args) { }
	public void OnDeselecting(SelectionEventArgs args) { }
	public void PopulateContextMenuOptions(ContextMenuData menu)
	{
		// Without a control unit no options are added, so GetPrimaryInteractionOption then returns
		// default.
		if (VKClient.ControlUnitId == null) return;

		EntityId unitId = VKClient.ControlUnitId.Value;
		EntityId itemId = Item.Id;
		
		menu.AddOption("Examine", "Examine", async () =>
		{
			await VKClient.SendUnitCommand("Examine", (writer) =>
			{
				itemId.Serialize(writer);
			});
		});

		// The item id is captured when the menu is built, but Item.Quantity is read when the
		// option runs, so the whole stack at that moment is dropped.
		menu.AddOption("Activate", "Drop", async () =>
		{
			await VKClient.SendUnitInteraction(unitId, "Drop", (writer) =>
			{
				itemId.Serialize(writer);
				writer.Write(Item.Quantity);
			});
		});

		// Split is offered only for stacks above one and sends half the quantity, rounded down by
		// integer division; for example, 5 sends 2.
		if (Item.Quantity > 1)
		{
			menu.AddOption("Activate", "Split", async () =>
			{
				await VKClient.SendUnitInteraction(unitId, "Split", (writer) =>
				{
					itemId.Serialize(writer);
					writer.Write(Item.Quantity / 2);
				});
			});
		}

		System.Collections.Generic.List<UnitInteractionOption> availableInteractionOptions = new();
		Item.GetInteractionOptions(availableInteractionOptions);
		foreach (UnitInteractionOption interactionOption in availableInteractionOptions)
		{
			if (interactionOption.Name == "Take") continue;
			// Unlike Drop and Split, these interactions target the item id itself and send no
			// payload.
			menu.AddOption("Activate", interactionOption.Name, async () =>
			{
				await VKClient.SendUnitInteraction(itemId, interactionOption.Name);
			});
		}
	}

	/// <summary>
	/// The primary option is the first one added, which is Examine whenever a control unit exists.
	/// </summary>
	public ContextMenuOption GetPrimaryInteractionOption(ContextMenuData menu)
	{
		PopulateContextMenuOptions(menu);
		return menu.Options.FirstOrDefault();
	}

	private ContextMenuOption GetExamineOption()
	{
		return new ContextMenuOption("Examine", $"Examine {Item}", async () =>
		{
			await VKClient.SendUnitCommand("Examine", (writer) =>
			{
				Item.Id.Serialize(writer);
			});
		});
	}
	#endregion
}
