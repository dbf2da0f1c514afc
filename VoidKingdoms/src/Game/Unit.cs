/*
 * Models a game unit as a world object whose features live in a collection of UnitBehavior
 * components. Health, hunger, movement, inventory and actions are read through cached properties
 * that ask the collection to add the component on first use if it is absent, while the optional
 * character component is only looked up. Time, datablock gathering and interaction options are
 * passed on to the components that implement the matching interfaces. Serialization writes
 * sections chosen by the object's flags, and reading rebuilds components by type name. Moving the
 * unit between worlds re-registers it with each world's unit manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MagnaliumEngine;
using MagnaliumEngine.Data;

using VoidKingdoms.Net;

namespace VoidKingdoms.Game
{
	public class Unit : WorldObjectBase<Unit>, ITemporal, IExpressSex
	{
		private UnitTypeData typeData;
		private readonly ComponentCollection<UnitBehavior> components;

		private UnitActions actions;
		private ICharacter character;
		private UnitHealth health;
		private UnitHunger hunger;
		private UnitMovement movement;
		private UnitInventory inventory;
		private IMeleeWeapon unarmedAttack;

		public override string Name
		{
			get
			{
				string name;
				// A non-blank custom name wins; otherwise the character's name is used, and
				// without a character the type's singular name.
				if (!string.IsNullOrWhiteSpace(CustomName))
					name = CustomName;
				else
					name = Character?.Name ?? TypeData.SingularName;
				return name;
			}
			set => base.Name = value;
		}

		public UnitTypeData TypeData
		{
			get { return typeData; }
			set
			{
				typeData = value;
			}
		}

		public ComponentCollection<UnitBehavior> Components => components;

		/// <summary>
		/// Each of these caches its component on first read, and passing true asks the collection
		/// to add a fresh component when the unit has none.
		/// </summary>
		public UnitActions Actions => actions ?? (actions = this.GetRequiredComponent<UnitActions>(true));
		public UnitHealth Health => health ?? (health = this.GetRequiredComponent<UnitHealth>(true));
		public UnitHunger Hunger => hunger ?? (hunger = this.GetRequiredComponent<UnitHunger>(true));
		public UnitMovement Movement => movement ?? (movement = this.GetRequiredComponent<UnitMovement>(true));
		public UnitInventory Inventory => inventory ?? (inventory = this.GetRequiredComponent<UnitInventory>(true));

		/// <summary>
		/// Unlike the properties above, the character is optional: while none is found the field
		/// stays null, and the lookup repeats on every read.
		/// </summary>
		public ICharacter Character => character ?? (character = this.GetComponent<ICharacter>());

		/// <summary>
		/// The unarmed attack is built with the unit's own Id, which is how
		/// AttackResult.Deserialize tells it apart from inventory weapons.
		/// </summary>
		public IMeleeWeapon UnarmedAttack => unarmedAttack ?? (unarmedAttack = new MeleeWeaponBase(Id, TypeData.UnarmedAttack));

		public bool IsAlive => Health.HitPoints > 0;

		/// <summary>
		/// Falls back from the character's sex to the first component that expresses one, then to
		/// Sex.None.
		/// </summary>
		public Sex Sex => Character?.Sex ?? components.OfType<IExpressSex>().FirstOrDefault()?.Sex ?? Sex.None;

		/// <summary>
		/// Adds no components itself; the lazy properties above or Deserialize fill them in later.
		/// </summary>
		public Unit(EntityId id, UnitTypeData typeData) : base()
		{
			this.Id = id;
			this.typeData = typeData;
			components = new ComponentCollection<UnitBehavior>();
			// These handlers and the UnitBehavior.Unit setter keep both sides linked; the setter's
			// equality check stops the two from calling each other endlessly.
			components.ComponentAdded += delegate (UnitBehavior b) { b.Unit = this; };
			components.ComponentRemoved += delegate (UnitBehavior b) { b.Unit = null; };

			WorldChanged += OnWorldChanged;
		}

		/// <summary>
		/// New units get a fresh id and the five standard components up front, and the cache fields
		/// are filled directly.
		/// </summary>
		public Unit(UnitTypeData typeData) : this(EntityId.New<Unit>(), typeData)
		{
			actions = AddComponent<UnitActions>();
			health = AddComponent<UnitHealth>();
			hunger = AddComponent<UnitHunger>();
			movement = AddComponent<UnitMovement>();
			inventory = AddComponent<UnitInventory>();
		}

		private void OnWorldChanged(object sender, ObjectWorldChangedEventArgs<Unit> e)
		{
			// remove unit from unit manager in previous world
			e.FromWorld?.UnitManager.RemoveUnit(this);

			// add unit to unit manager in new world
			e.ToWorld?.UnitManager.AddUnit(this);
		}

		/// <summary>
		/// Iterates a snapshot array, so a component that adds or removes components while
		/// advancing does not disturb the loop.
		/// </summary>
		public void AdvanceTime(TimeSpan elapsed)
		{
			// invoke unit components
			foreach (var component in components.OfType<ITemporal>().ToArray())
				component.AdvanceTime(elapsed);
		}

		public override void GetDatablocks(List<Datablock> datablocks)
		{
			// add unit typedata
			datablocks.Add(typeData);

			// invoke behavior components
			foreach (var rd in components.OfType<IReferenceDatablocks>())
				rd.GetDatablocks(datablocks);
		}

		public void AddComponent(UnitBehavior component) => components.AddComponent(component);

		public T AddComponent<T>() where T : UnitBehavior, new() => components.AddComponent<T>();

		public bool RemoveComponent(UnitBehavior component) => components.RemoveComponent(component);

		public T GetComponent<T>() => components.GetComponent<T>();
		public UnitBehavior GetComponent(Type type) => components.GetComponent(type);
		public T GetRequiredComponent<T>(bool addIfMissing = false) where T : UnitBehavior, new() => components.GetRequiredComponent<T>(addIfMissing);

		public bool HasComponent<T>() where T : UnitBehavior => components.HasComponent<T>();
		public bool HasComponent(UnitBehavior component) => components.HasComponent(component);

		public T[] GetComponents<T>() where T : UnitBehavior => components.GetComponents<T>();
		public void RemoveComponents<T>() where T : UnitBehavior => components.RemoveComponents<T>();

		public override void Serialize(System.IO.BinaryWriter writer, SerializationContext ctx)
		{
			// Each section is guarded by the object's flags, and Deserialize reads the same
			// sections in the same order, so both ends must agree on the flags.
			if (HasFlags(WF_ID))
				Id.Serialize(writer);
			if (HasFlags(WF_TYPE))
				writer.Write(typeData.Name);
			if (HasFlags(WF_POSITION))
			{
				writer.Write(Position.x);
				writer.Write(Position.y);
				writer.Write(Position.z);
			}
			if (HasFlags(WF_COMPONENTS))
			{
				// Components are written as a count, then each one's short type name followed by
				// its own data.
				writer.Write(components.Count);
				foreach (var c in components)
				{
					writer.Write(c.GetType().Name);
					c.Serialize(writer, ctx);
				}
			}
		}

		public override void Deserialize(System.IO.BinaryReader reader, SerializationContext ctx)
		{
			if (HasFlags(WF_ID))
				Id = EntityId.Deserialize(reader);
			if (HasFlags(WF_TYPE))
				TypeData = Datablock.DeserializeReference<UnitTypeData>(reader, ctx);
			if (HasFlags(WF_POSITION))
				Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			if (HasFlags(WF_COMPONENTS))
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string behaviorType = reader.ReadString();
					// An unknown type name aborts with InvalidDataException, because that
					// component's data could not be skipped or parsed.
					var type = TypeCatalog.GetType<UnitBehavior>(behaviorType) ?? throw new InvalidDataException("Could not find type in UnitBehavior type catalog: \"" + behaviorType + "\"");
					// An existing component of that type is updated in place; otherwise one is
					// created through its parameterless constructor and attached before reading.
					// Components not named in the stream are left untouched.
					var behavior = this.GetComponent(type);
					if (behavior == null)
					{
						behavior = (UnitBehavior)Activator.CreateInstance(type);
						this.AddComponent(behavior);
					}
					behavior.Deserialize(reader, ctx);
				}
			}
		}

		public override void GetInteractionOptions(List<UnitInteractionOption> options)
		{
			base.GetInteractionOptions(options);
			foreach (var b in components)
				b.GetInteractionOptions(options);
		}
	}
}
