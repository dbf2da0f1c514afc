/*
 * Base class for unit components: it keeps its owning unit and that unit's component collection in
 * step, exposes the unit's world and tile, and supplies default serialization and interaction
 * hooks.
 */
using System;
using System.Collections.Generic;

using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    public abstract class UnitBehavior : ISerializable, IInteractable
    {
		private Unit unit;

		public Unit Unit
		{
			get => unit; set
			{
				// Returning on an unchanged value ends the round trip where AddComponent's handler
				// sets Unit back to the same unit.
				if (unit == value)
					return;
				Unit old = unit;
				if (old != null && old.HasComponent(this))
					old.RemoveComponent(this);
				unit = value;
				if (unit != null && !unit.HasComponent(this))
					unit.AddComponent(this);
				UnitChanged?.Invoke(old, unit);
			}
		}
		public event Action<Unit, Unit> UnitChanged;

		public World World => Unit?.World;
		public GridTile Tile => Unit?.Tile;

		/// <summary>
		/// The default writes nothing and Deserialize reads nothing, so a subclass that writes data
		/// must override both to keep the stream aligned.
		/// </summary>
		public virtual void Serialize(System.IO.BinaryWriter writer, SerializationContext ctx)
		{
			Debug.LogWarning("Unit behavior " + GetType().Name + ".Serialize not implemented");
		}
		public virtual void Deserialize(System.IO.BinaryReader reader, SerializationContext ctx)
		{

		}

		public virtual void GetInteractionOptions(List<UnitInteractionOption> options) => UnitInteractionOption.GetInteractionOptions(this, options);
    }
}
