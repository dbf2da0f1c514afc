/*
 * Gives a unit an inventory by wrapping an ItemManager and forwarding its events, and adds
 * stacking, quantity-based taking, splitting and dropping on top. Network updates reconcile the
 * held items with a received list, while time and datablock requests pass through to each item.
 * The Loot, Drop and Split interaction handlers read their arguments from the interaction's
 * reader, check who may act, and then call the plain Drop and Split methods. Adding or removing
 * armor on a player refreshes that player's avatar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using MagnaliumEngine;
using MagnaliumEngine.Data;

using VoidKingdoms.Net;
using VoidKingdoms.Net.Client;

namespace VoidKingdoms.Game
{
	public class UnitInventory : UnitBehavior, IItemManager, IReferenceDatablocks, ITemporal
	{
		private readonly ItemManager itemManager = new ItemManager();

		public event Action<ObjectAddedEventArgs<Item>> ItemAdded
		{
			add => itemManager.ItemAdded += value;
			remove => itemManager.ItemAdded -= value;
		}

		public event Action<ObjectRemovedEventArgs<Item>> ItemRemoved
		{
			add => itemManager.ItemRemoved += value;
			remove => itemManager.ItemRemoved -= value;
		}

		public event Action Updated
		{
			add => itemManager.Updated += value;
			remove => itemManager.Updated -= value;
		}

		public UnitInventory() : base()
		{
			// The forwarding events attach these handlers directly to the wrapped item manager.
			ItemAdded += OnItemAdded;
			ItemRemoved += OnItemRemoved;
		}

		private void OnItemRemoved(ObjectRemovedEventArgs<Item> args)
		{
			if (args.Removed.HasComponent<Armor>() && Unit.GetComponent<PlayerCharacter>() != null)
				Unit.GetRequiredComponent<PlayerCharacter>().UpdateAvatar();
		}

		private void OnItemAdded(ObjectAddedEventArgs<Item> args)
		{
			// Only armor changes affect the avatar, so other items do not trigger a refresh.
			if (args.Added.HasComponent<Armor>() && Unit.Character != null && Unit.Character.IsPlayer)
				Unit.GetRequiredComponent<PlayerCharacter>().UpdateAvatar();
		}

		public void GetDatablocks(List<Datablock> datablocks)
		{
			foreach (var item in itemManager.GetItems())
				item.GetDatablocks(datablocks);
		}

		public override void Serialize(BinaryWriter writer, SerializationContext ctx)
		{
			var items = itemManager.GetItems();
			writer.Write(items.Count);
			foreach (var item in items)
				item.Serialize(writer, ctx);
		}

		public override void Deserialize(BinaryReader reader, SerializationContext ctx)
		{
			// Reconciles with the received list: every current item is unmarked, each item read
			// from the stream is updated or created and then marked, and items left unmarked were
			// not sent and are removed.
			var items = itemManager.GetItems();
			foreach (var item in items)
				item.Ghosted = false;
			int itemCount = reader.ReadInt32();
			for (int i = 0; i < itemCount; i++)
			{
				var item = itemManager.UpdateItem(reader, ctx);
				item.Ghosted = true;
			}
			foreach (var item in items)
			{
				if (!item.Ghosted)
				{
					itemManager.RemoveItem(item);
				}
			}
		}

		/// <summary>
		/// Adding through the interface always uses stacking.
		/// </summary>
		void IItemManager.AddItem(Item item) => AddItem(item);

		/// <summary>
		/// A stackable item whose type already has a stack merges into it: adding 3 arrows to a
		/// stack of 5 leaves one stack of 8, and the passed item itself is not stored. With false,
		/// the item is stored as its own entry.
		/// </summary>
		public void AddItem(Item item, bool addToExistingStack = true)
		{
			if (addToExistingStack && item.TypeData.IsStackable)
			{
				var existingItem = GetItem(item.TypeData);
				if (existingItem != null)
				{
					existingItem.Quantity += item.Quantity;
					return;
				}
			}
			itemManager.AddItem(item);
		}

		public Item GetItem(ItemTypeData itemTypeData) => GetItems(i => i.TypeData == itemTypeData).FirstOrDefault();

		public Item GetItem(string itemTypeName) => string.IsNullOrWhiteSpace(itemTypeName) ? null : GetItems(itemTypeName).FirstOrDefault();

		public Item GetItem(EntityId id) => itemManager.GetItem(id);

		public IReadOnlyList<Item> GetItems(Func<Item, bool> predicate = null) => itemManager.GetItems(predicate);

		public IReadOnlyList<Item> GetItems(ItemTypeData itemTypeData) => itemManager.GetItems(i => i.TypeData == itemTypeData);

		public IReadOnlyList<Item> GetItems(string itemTypeName) => itemManager.GetItems(i => i.TypeData.Name == itemTypeName);

		public bool RemoveItem(Item item) => itemManager.RemoveItem(item);

		public Item UpdateItem(BinaryReader reader, SerializationContext ctx) => itemManager.UpdateItem(reader, ctx);

		/// <summary>
		/// A null type or blank name counts as zero; otherwise the quantities of all matching
		/// stacks are summed.
		/// </summary>
		public int GetItemCount(ItemTypeData itemTypeData) => itemTypeData == null ? 0 : GetItems(itemTypeData).Sum(i => i.Quantity);

		public int GetItemCount(string itemTypeName) => string.IsNullOrWhiteSpace(itemTypeName) ? 0 : GetItems(i => i.TypeData.Name == itemTypeName).Sum(i => i.Quantity);

		public Item TakeItems(string itemTypeName, int takeQuantity)
		{
			var items = GetItems(itemTypeName).ToList();

			// Works in two passes. The first plans how much to take from each stack of the type
			// without changing anything, and returns null if there is no stack or too little in
			// total; only then are items removed. Taking 6 from stacks of 3 and 5 plans 3 and 3,
			// removes the first stack whole and splits 3 off the second.
			var itemIds = new Dictionary<EntityId, int>();
			Item first = null;
			int initialQuantity = takeQuantity;
			foreach (var item in items)
			{
				if (first == null)
					first = item;
				if (item.Quantity >= takeQuantity)
				{
					itemIds[item.Id] = takeQuantity;
					takeQuantity = 0;
					break;
				}
				itemIds[item.Id] = item.Quantity;
				takeQuantity -= item.Quantity;
			}
			if (first == null || takeQuantity > 0)
				return null;

			List<Item> removedItems = new List<Item>();

			foreach (KeyValuePair<EntityId, int> kvp in itemIds)
			{
				var removed = TakeItems(kvp.Key, kvp.Value);
				if (removed != null)
					removedItems.Add(removed);
			}

			// A single taken piece is returned as is; when several stacks were drawn on, a copy of
			// the first carrying the full requested quantity (6 in the example) stands for all of
			// them.
			if (removedItems.Count == 1)
			{
				if (removedItems[0].Quantity == 0)
					removedItems[0].Quantity = initialQuantity;
				return removedItems[0];
			}
			else
			{
				first = first.Copy();
				first.Quantity = initialQuantity;
				return first;
			}
		}

		/// <summary>
		/// Returns null when the item is missing or holds too little, returns the item itself when
		/// its whole quantity is taken, and otherwise splits off the requested amount.
		/// </summary>
		public Item TakeItems(EntityId entityId, int takeQuantity)
		{
			var item = GetItem(entityId);
			if (item == null)
				return null;
			if (item.Quantity < takeQuantity)
				return null;
			if (item.Quantity == takeQuantity)
			{
				RemoveItem(item);
				return item;
			}
			return item.Split(takeQuantity);
		}

		public void AdvanceTime(TimeSpan elapsed)
		{
			foreach (var item in itemManager.GetItems())
				item.AdvanceTime(elapsed);
		}

		[Interaction(null)]
		public UnitInteractionResult Loot(UnitInteractAction interaction)
		{
			// Only dead units can be looted.
			if (Unit.IsAlive)
				return UnitInteractionResult.Fail(interaction.Unit, Unit.Name + " could not be looted because " + Pronouns.Get3rdPersonSingularSubject(Unit, false) + " is still alive.");

			// Each item goes through AddItem, so it may merge into the looter's stacks; the
			// message uses the moved item's own quantity.
			foreach (var item in Unit.Inventory.GetItems())
			{
				Unit.Inventory.RemoveItem(item);
				interaction.Unit.Inventory.AddItem(item);

				string itemText;
				if (item.Quantity == 1)
					itemText = item.TypeData.Article + " " + item.TypeData.SingularName;
				else
					itemText = item.Quantity.ToString() + " " + item.TypeData.PluralName;
				interaction.Client?.SendMessage("You loot " + itemText + ".", "loot");
			}
			// Clearing World detaches the emptied unit from the world it lay in.
			Unit.World = null;

			return UnitInteractionResult.Success(interaction.Unit, interaction.Unit + " has looted " + Unit.Name + ".");
		}

		[Interaction(null)]
		public UnitInteractionResult Drop(UnitInteractAction interaction)
		{
			// Another unit may act on this inventory only once its owner is dead; a living unit
			// may always act on its own.
			if (Unit.IsAlive && interaction.Unit != Unit)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be dropped from " + Unit.Name + " because " + Pronouns.Get3rdPersonSingularSubject(Unit, false) + " is still alive.");

			if (interaction.Reader == null)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be dropped from " + Unit.Name + " because no argument reader was provided.");

			EntityId itemId = EntityId.Deserialize(interaction.Reader);

			var item = GetItem(itemId);
			if (item == null)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be dropped from " + Unit.Name + " because it was not found in " + Pronouns.Get3rdPersonSingularPossessive(Unit, false) + " inventory.");

			// Arguments are an item id and an optional quantity; when the reader is already at the
			// end of its stream, the quantity defaults to 1.
			int quantity = interaction.Reader.BaseStream.Position == interaction.Reader.BaseStream.Length ? 1 : interaction.Reader.ReadInt32();

			// Valid quantities run from 1 up to the whole stack.
			if (quantity < 1 || quantity > item.Quantity)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be dropped from " + Unit.Name + " because an invalid quantity was provided. Must be greater than 0 and less than " + (item.Quantity + 1) + ".");

			var drop = Drop(item, quantity);
			return UnitInteractionResult.Success(interaction.Unit, "Dropped " + drop.Name + ".");
		}

		[Interaction(null)]
		public UnitInteractionResult Split(UnitInteractAction interaction)
		{
			if (Unit.IsAlive && interaction.Unit != Unit)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be split in " + Unit.Name + "'s inventory because " + Pronouns.Get3rdPersonSingularSubject(Unit, false) + " is still alive.");

			if (interaction.Reader == null)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be split in " + Unit.Name + "'s inventory because no argument reader was provided.");

			EntityId itemId = EntityId.Deserialize(interaction.Reader);

			var item = GetItem(itemId);
			if (item == null)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be split because it was not found in  " + Unit.Name + "'s inventory.");

			int quantity = interaction.Reader.BaseStream.Position == interaction.Reader.BaseStream.Length ? 1 : interaction.Reader.ReadInt32();

			// Splitting must leave at least one behind, so a stack of 5 allows quantities from 1
			// to 4.
			if (quantity < 1 || quantity >= item.Quantity)
				return UnitInteractionResult.Fail(interaction.Unit, "Item could not be split because an invalid quantity was provided. Must be greater than 0 and less than " + item.Quantity + ".");

			var split = Split(item, quantity);
			return UnitInteractionResult.Success(interaction.Unit, "Split " + split.Name + " from " + item.Name + ".");
		}

		public Item Drop(Item item, int quantity)
		{
			Item drop;
			// Dropping the whole stack moves the item itself. A partial drop, or a full one whose
			// removal failed, splits off a new item if the original is still held, and throws
			// otherwise.
			if (quantity == item.Quantity && RemoveItem(item))
				drop = item;
			else
			{
				if (GetItem(item.Id) != null)
					drop = item.Split(quantity);
				else
					throw new InvalidOperationException("Cannot drop " + item.Name + " from unit " + Unit.Name + " because it is not found on the unit.");
			}
			// The dropped item is placed at the unit's position in the unit's world, even when
			// that world is null.
			drop.SetPosition(World, Unit.Position);
			if (World == null)
				Debug.LogWarning("Unit " + Unit.Name + ", " + Unit.Id + ", dropped " + drop.Name + ", " + drop.Id + ", outside of a world instance.");
			else
				Debug.LogGame("Unit " + Unit.Name + ", " + Unit.Id + ", dropped " + drop.Name + ", " + drop.Id + ", in world " + World.Name);
			return drop;
		}

		public Item Split(Item item, int quantity)
		{
			if (GetItem(item.Id) == null)
				throw new InvalidOperationException("Cannot split " + item.Name + " from unit " + Unit.Name + " because it is not found on the unit.");
			if (quantity < 1 || quantity >= item.Quantity)
				throw new ArgumentException("Cannot split " + item.Name + " from unit " + Unit.Name + " because an invalid quantity was provided.");
			var split = item.Split(quantity);
			// Added with stacking off, because AddItem would otherwise merge the split part
			// straight back into the stack it came from.
			AddItem(split, false);
			return split;
		}
	}
}
