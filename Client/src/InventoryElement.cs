/*
 * Shows a unit inventory as a label above a container holding one ItemElement per item, keyed by
 * item id. Update brings the elements in line with the inventory's current items instead of
 * rebuilding them all.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

[UxmlElement]
public partial class InventoryElement : VisualElement
{
	public UnitInventory Inventory { get; private set; }
	public Label InventoryLabel { get; private set; }
	public VisualElement ItemContainer { get; private set; }

	/// <summary>
	/// Children added through Add go into ItemContainer, which is why the constructor uses
	/// hierarchy.Add for the label and the container themselves.
	/// </summary>
	public override VisualElement contentContainer => ItemContainer;

	private readonly Dictionary<EntityId, ItemElement> itemElements = new Dictionary<EntityId, ItemElement>();

	public InventoryElement()
	{
		InventoryLabel = new Label()
		{
			name = "InventoryLabel",
			text = "Inventory"
		};
		hierarchy.Add(InventoryLabel);

		ItemContainer = new VisualElement
		{
			name = "ItemContainer"
		};
		ItemContainer.AddToClassList("item-container");
		hierarchy.Add(ItemContainer);
	}

	public void SetInventory(UnitInventory inventory, AssetLoader assetLoader)
	{
		Inventory = inventory;
		Update(assetLoader);
	}

	public void Update(AssetLoader assetLoader)
	{
		if (Inventory == null)
		{
			itemElements.Clear();
			ItemContainer.Clear();
			return;
		}

		var items = Inventory.GetItems();

		// Remove stale items that are no longer in the inventory
		var existingItemIds = itemElements.Keys.ToArray();
		for (int i = 0; i < existingItemIds.Length; ++i)
		{
			var itemId = existingItemIds[i];
			if (!items.Any(item => item.Id == itemId))
			{
				itemElements[itemId].RemoveFromHierarchy();
				itemElements.Remove(itemId);
			}
		}

		foreach (var item in items)
		{
			if (!itemElements.TryGetValue(item.Id, out var itemElement))
			{
				// Create a new item element if one doesn't exist
				itemElements[item.Id] = itemElement = new ItemElement();
				itemElement.SetItem(assetLoader, Inventory.Unit, item);
				ItemContainer.Add(itemElement);
			}
			itemElement.Update();
		}
	}
}
