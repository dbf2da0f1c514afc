using System;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// A container of items: a world's items or a unit's inventory.
    /// </summary>
    public interface IItemManager
    {
        event Action Updated;

        void AddItem(Item item);
    }
}
