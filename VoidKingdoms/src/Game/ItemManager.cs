/*
 * Keeps an in-memory list of items and raises events when items are added, removed or change
 * quantity. Adding or removing fires ItemAdded or ItemRemoved, then Updated; quantity changes fire
 * Updated through a handler attached on add and detached on remove. UpdateItem reads a serialized
 * item, creating and adding one for an unknown id or refreshing the existing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
	public class ItemManager : IItemManager
	{
		private readonly List<Item> items = new List<Item>();

		public event Action<ObjectAddedEventArgs<Item>> ItemAdded;
		public event Action<ObjectRemovedEventArgs<Item>> ItemRemoved;
		public event Action Updated;

		/// <summary>
		/// Both branches return an array copy, so later list changes don't affect the caller's
		/// result.
		/// </summary>
		public IReadOnlyList<Item> GetItems(Func<Item, bool> predicate = null)
			=> predicate == null ? Array.AsReadOnly(items.ToArray()) : (IReadOnlyList<Item>)items.Where(predicate).ToArray();

		public Item GetItem(EntityId id)
			=> items.FirstOrDefault(u => u.Id == id);

		public void AddItem(Item item)
		{
			// Skipping duplicates keeps the quantity handler from being attached twice.
			if (items.Contains(item))
				return;

			items.Add(item);
			ItemAdded?.Invoke(new ObjectAddedEventArgs<Item>(item));

			item.QuantityChanged += OnUpdated;

			OnUpdated();
		}

		public bool RemoveItem(Item item)
		{
			if (!items.Remove(item))
				return false;

			ItemRemoved?.Invoke(new ObjectRemovedEventArgs<Item>(item));

			item.QuantityChanged -= OnUpdated;
			OnUpdated();

			return true;
		}

		public Item UpdateItem(BinaryReader reader, SerializationContext ctx)
		{
			long startPos = reader.BaseStream.Position;
			var id = EntityId.Deserialize(reader);

			var item = GetItem(id);
			if (item == null)
			{
				var type = Datablock.DeserializeReference<ItemTypeData>(reader, ctx);
				item = new Item(id, type);

				// Rewinding lets Item.Deserialize read from where the id began, since the id, and
				// for new items the type, were read only to look up or build the item.
				reader.BaseStream.Position = startPos;
				item.Deserialize(reader, ctx);
				AddItem(item);

				return item;
			}
			else
			{
				reader.BaseStream.Position = startPos;
				item.Deserialize(reader, ctx);

				return item;
			}
		}

		private void OnUpdated()
			=> Updated?.Invoke();
	}
}
