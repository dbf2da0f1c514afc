/*
 * Items placed in worlds carry a shared type datablock, a quantity and a set of behavior
 * components. Behaviors such as food, armor and melee weapons read their stats from their own
 * referenced datablocks and fall back to constants when none is set. Item and behavior stay linked
 * in both directions through the collection's events and the behavior's Item setter. Each class
 * writes and reads its fields in one fixed order, and Item gates each section on write flags and
 * tags components by type name. Copy reuses that round trip as a clone, and Split builds on Copy.
 */
using MagnaliumEngine;
using MagnaliumEngine.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace VoidKingdoms.Game
{
    public class Food : ItemBehavior, IReferenceDatablocks
    {
        /// <summary>
        /// Serves both as the fallback when no type datablock is assigned and as the starting value
        /// of FoodTypeData.Nourishment, so the two agree.
        /// </summary>
        public const float DefaultNourishment = 0.25f;

        private FoodTypeData typeData;
        public FoodTypeData TypeData { get => typeData; set => typeData = value; }

        public float BaseNourishment => TypeData?.Nourishment ?? DefaultNourishment;

        public void GetDatablocks(List<Datablock> datablocks)
        {
            // Null is skipped, as is a datablock already in the list, so one shared datablock
            // appears only once however many behaviors reference it.
            if (typeData is not null && !datablocks.Contains(typeData)) datablocks.Add(typeData);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // A presence flag comes before the reference so Deserialize knows whether a reference
            // follows.
            writer.Write(typeData is not null);
            if (typeData is not null) Datablock.SerializeReference(typeData, writer, ctx);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            // When the flag is false, the existing typeData is left as it is rather than cleared.
            if (reader.ReadBoolean()) typeData = Datablock.DeserializeReference<FoodTypeData>(reader, ctx);
        }

        [Interaction]
        public UnitInteractionResult Eat(UnitInteractAction interaction)
        {
            // The fullness test lets the unit eat as long as half the nourishment still fits under
            // 1. With the default 0.25, a satisfaction of 0.8 gives 0.925, so the unit eats and
            // satisfaction rises by 0.25. A satisfaction of 0.9 gives 1.025, so eating fails.
            Unit sender = interaction.Unit;

            // if already full, abort
            if (sender.Hunger.Satisfaction + BaseNourishment / 2f > 1) return UnitInteractionResult.Fail(sender, sender + " is too full to eat " + Item.TypeData.Article + " " + Item.TypeData.SingularName + ".");

            // apply nourishment
            sender.Hunger.Satisfaction += BaseNourishment;

            Item.World = null;

            // The returned item is formatted through ToString, which returns Name, so the message
            // uses the taken item's own article and name.
            Item eaten = sender.Inventory.TakeItems(Item.Id, 1);
            return UnitInteractionResult.Success(sender, sender + " eats " + eaten + ".");
        }
    }

    public class FoodTypeData : Datablock
    {
        public float Nourishment = Food.DefaultNourishment;

        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(Nourishment);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            Nourishment = reader.ReadSingle();
        }
    }

    public class Armor : ItemBehavior, IReferenceDatablocks, IArmor
    {
        private ArmorTypeData typeData;
        public ArmorTypeData TypeData { get => typeData; set => typeData = value; }
        public EntityId Id => Item.Id;
        /// <summary>
        /// Without a datablock the armor counts as 0, and AvatarOptionName below gives null rather
        /// than an empty string.
        /// </summary>
        public int BaseArmor => typeData?.ArmorValue ?? 0;
        public string AvatarOptionName => typeData?.AvatarOptionName;

        public void GetDatablocks(List<Datablock> datablocks)
        {
            if (typeData is not null && !datablocks.Contains(typeData)) datablocks.Add(typeData);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(typeData is not null);
            if (typeData is not null) Datablock.SerializeReference(typeData, writer, ctx);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            // As with Food, a false presence flag keeps whatever typeData was already set.
            if (reader.ReadBoolean()) typeData = Datablock.DeserializeReference<ArmorTypeData>(reader, ctx);
        }
    }

    public class ArmorTypeData : Datablock
    {
        public int ArmorValue = 1;
        public string AvatarOptionName = string.Empty;

        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            // These are written in the order OnDeserialize reads them; reordering either side
            // misreads every later field in the stream.
            writer.Write(ArmorValue);
            writer.Write(AvatarOptionName);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            ArmorValue = reader.ReadInt32();
            AvatarOptionName = reader.ReadString();
        }
    }

    /// <summary>
    /// Holds weapon stats that are not tied to an Item. It keeps its own Id and uses
    /// MeleeWeaponItem's constants as fallbacks.
    /// </summary>
    public class MeleeWeaponBase : IReferenceDatablocks, IMeleeWeapon, ISerializable
    {
        private MeleeWeaponTypeData typeData;

        public EntityId Id { get; private set; }
        public MeleeWeaponTypeData TypeData { get => typeData; set => typeData = value; }
        public float BaseMaximumRange => TypeData?.MaximumRange ?? MeleeWeaponItem.DefaultMaximumRange;
        public int BaseMinimumDamage => TypeData?.MinimumDamage ?? MeleeWeaponItem.DefaultMinimumDamage;
        public int BaseMaximumDamage => TypeData?.MaximumDamage ?? MeleeWeaponItem.DefaultMaximumDamage;
        public DamageType BaseDamageType => TypeData?.DamageType ?? MeleeWeaponItem.DefaultDamageType;
        /// <summary>
        /// Without a datablock, the 2-second default is turned into a TimeSpan on each read.
        /// </summary>
        public TimeSpan BaseAttackCooldown => TypeData?.AttackCooldown ?? TimeSpan.FromSeconds(MeleeWeaponItem.DefaultAttackCooldownSeconds);
        public string AttackEffectName => TypeData?.AttackEffectName ?? string.Empty;

        public MeleeWeaponBase(EntityId id, MeleeWeaponTypeData typeData = null)
        {
            Id = id;
            TypeData = typeData;
        }

        public void GetDatablocks(List<Datablock> datablocks)
        {
            if (typeData is not null && !datablocks.Contains(typeData)) datablocks.Add(typeData);
        }

        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // The Id comes before the presence flag, and Deserialize reads them in that same
            // order.
            Id.Serialize(writer);

            writer.Write(typeData is not null);
            if (typeData is not null) Datablock.SerializeReference(typeData, writer, ctx);
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            Id = EntityId.Deserialize(reader);

            if (reader.ReadBoolean()) typeData = Datablock.DeserializeReference<MeleeWeaponTypeData>(reader, ctx);
        }
    }

    public class MeleeWeaponItem : ItemBehavior, IReferenceDatablocks, IMeleeWeapon
    {
        /// <summary>
        /// These constants feed this class's fallbacks, MeleeWeaponBase's fallbacks and
        /// MeleeWeaponTypeData's starting values. The exception is the type data's damage type,
        /// which names Bludgeoning directly instead of using DefaultDamageType.
        /// </summary>
        public const float DefaultMaximumRange = 0.5f;
        public const int DefaultMinimumDamage = 1;
        public const int DefaultMaximumDamage = 4;
        public const DamageType DefaultDamageType = DamageType.Bludgeoning;
        public const float DefaultAttackCooldownSeconds = 2f;

        private MeleeWeaponTypeData typeData;

        public MeleeWeaponTypeData TypeData { get => typeData; set => typeData = value; }

        // IMeleeWeapon implementation

        public EntityId Id => Item.Id;
        /// <summary>
        /// Name comes from the item, so it follows CustomName and the stack quantity.
        /// </summary>
        public string Name => Item.Name;
        public float BaseMaximumRange => TypeData?.MaximumRange ?? DefaultMaximumRange;
        public int BaseMinimumDamage => TypeData?.MinimumDamage ?? DefaultMinimumDamage;
        public int BaseMaximumDamage => TypeData?.MaximumDamage ?? DefaultMaximumDamage;
        public DamageType BaseDamageType => TypeData?.DamageType ?? DefaultDamageType;
        public TimeSpan BaseAttackCooldown => TypeData?.AttackCooldown ?? TimeSpan.FromSeconds(DefaultAttackCooldownSeconds);
        public string AttackEffectName => TypeData?.AttackEffectName ?? string.Empty;

        // IReferenceDatablocks implementation

        public void GetDatablocks(List<Datablock> datablocks)
        {
            if (typeData is not null && !datablocks.Contains(typeData)) datablocks.Add(typeData);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(typeData is not null);
            if (typeData is not null) Datablock.SerializeReference(typeData, writer, ctx);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            if (reader.ReadBoolean()) typeData = Datablock.DeserializeReference<MeleeWeaponTypeData>(reader, ctx);
        }
    }

    public class MeleeWeaponTypeData : Datablock
    {
        /// <summary>
        /// Starts at Bludgeoning by naming it directly, not through
        /// MeleeWeaponItem.DefaultDamageType.
        /// </summary>
        public DamageType DamageType = DamageType.Bludgeoning;
        public float MaximumRange = MeleeWeaponItem.DefaultMaximumRange;
        public TimeSpan AttackCooldown = TimeSpan.FromSeconds(MeleeWeaponItem.DefaultAttackCooldownSeconds);
        public int MinimumDamage = MeleeWeaponItem.DefaultMinimumDamage;
        public int MaximumDamage = MeleeWeaponItem.DefaultMaximumDamage;
        public string AttackEffectName = string.Empty;

        public SoundsCollection Sounds { get; private set; } = new SoundsCollection();

        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            // The enum is stored as its int value, and OnDeserialize casts it back.
            writer.Write((int)DamageType);
            writer.Write(MaximumRange);
            // The cooldown is stored as float seconds, so precision beyond what a float holds is
            // lost on a round trip; the 2-second default survives exactly.
            writer.Write((float)AttackCooldown.TotalSeconds);
            writer.Write(MinimumDamage);
            writer.Write(MaximumDamage);
            writer.Write(AttackEffectName);

            // Sounds come after all scalar fields, and OnDeserialize also reads them last.
            Sounds.Serialize(writer, ctx);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            DamageType = (DamageType)reader.ReadInt32();
            MaximumRange = reader.ReadSingle();
            AttackCooldown = TimeSpan.FromSeconds(reader.ReadSingle());
            MinimumDamage = reader.ReadInt32();
            MaximumDamage = reader.ReadInt32();
            AttackEffectName = reader.ReadString();

            Sounds.Deserialize(reader, ctx);
        }
    }

    public sealed class Item : WorldObjectBase<Item>, ITemporal
    {
        /// <summary>
        /// 1 &lt;&lt; 5 is 32. This is the bit in the write-flag mask that gates the quantity field
        /// in Serialize and Deserialize.
        /// </summary>
        public const uint WF_QUANTITY = 1 << 5;

        private ItemTypeData typeData;
        private int quantity = 1;

        private readonly ComponentCollection<ItemBehavior> components;

        /// <summary>
        /// Both setters raise their event only when the new value differs, so assigning the current
        /// value again raises nothing.
        /// </summary>
        public ItemTypeData TypeData { get => typeData; set { if (typeData == value) return; typeData = value; TypeChanged?.Invoke(); } }
        public int Quantity { get => quantity; set { if (quantity == value) return; quantity = value; QuantityChanged?.Invoke(); } }

        public override string Name
        {
            get
            {
                // A non-blank CustomName always wins. Otherwise a quantity of 1 gives the article
                // plus the singular name, such as "an item", and a quantity of 3 gives "3 items".
                if (!string.IsNullOrWhiteSpace(CustomName)) return CustomName;
                else if (Quantity == 1) return TypeData.Article + " " + TypeData.SingularName;
                else return Quantity + " " + TypeData.PluralName;
            }
        }

        public ComponentCollection<ItemBehavior> Components => components;

        public event Action TypeChanged;
        public event Action QuantityChanged;

        public Item(EntityId id, ItemTypeData typeData)
        {
            Id = id;
            // Assigning the field directly bypasses the TypeData setter, so TypeChanged is not
            // raised during construction.
            this.typeData = typeData;

            components = new ComponentCollection<ItemBehavior>();
            // These handlers keep each behavior's Item pointing at the item whose collection holds
            // it. Together with the HasComponent checks in the Item setter, linking from either
            // side leaves both sides consistent.
            components.ComponentAdded += b => b.Item = this;
            components.ComponentRemoved += b => b.Item = null;

            WorldChanged += OnWorldChanged;
        }

        public Item(ItemTypeData typeData) : this(EntityId.New<Item>(), typeData) { }

        private void OnWorldChanged(object sender, ObjectWorldChangedEventArgs<Item> e)
        {
            // The item moves its registration from the old world's ItemManager to the new one's. A
            // null world on either side, when entering or leaving, skips that side.
            e.FromWorld?.ItemManager.RemoveItem(this);
            e.ToWorld?.ItemManager.AddItem(this);
        }

        public override void GetDatablocks(List<Datablock> datablocks)
        {
            // The type datablock is added here without a duplicate check. Each component that
            // references datablocks then adds its own and skips any already listed.
            datablocks.Add(typeData);
            foreach (IReferenceDatablocks rd in components.OfType<IReferenceDatablocks>()) rd.GetDatablocks(datablocks);
        }

        /// <summary>
        /// Components are copied to an array before ticking, so a component that adds or removes
        /// components during its tick does not change the sequence being looped over.
        /// </summary>
        public void AdvanceTime(TimeSpan elapsed)
        {
            // tick temporal components
            foreach (ITemporal t in components.OfType<ITemporal>().ToArray()) t.AdvanceTime(elapsed);
        }

        public Item Split(int quantity)
        {
            // The split amount must be at least 1 and less than the whole stack; splitting off all
            // 5 of a 5-stack throws.
            if (quantity < 1 || quantity >= Quantity) throw new ArgumentException("Cannot split " + Name + " because an invalid quantity was provided.");
            else
            {
                // For example, splitting 2 from a stack of 5 leaves this item at 3. The copy is
                // then taken at 3 and set to 2 on the next lines.
                Quantity -= quantity;

                Item clone = Copy();
                clone.Quantity = quantity;

                return clone;
            }
        }

        [Interaction]
        public UnitInteractionResult Take(UnitInteractAction interaction)
        {
            SetPosition(null, Vector3.zero);
            interaction.Unit.Inventory.AddItem(this, true);

            return UnitInteractionResult.Success(interaction.Unit, interaction.Unit + " took " + Name + " to " + Pronouns.Get3rdPersonSingularPossessive(interaction.Unit, false) + " inventory.");
        }

        public override string ToString() => Name;

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // Each section is gated by HasFlags, and Deserialize checks the same flags in the same
            // order. Writer and reader must see the same flags, or the stream is misread.
            if (HasFlags(WF_ID)) Id.Serialize(writer);
            if (HasFlags(WF_TYPE)) Datablock.SerializeReference(TypeData, writer, ctx);
            if (HasFlags(WF_QUANTITY)) writer.Write(quantity);
            if (HasFlags(WF_POSITION))
            {
                writer.Write(Position.x);
                writer.Write(Position.y);
                writer.Write(Position.z);
            }
            if (HasFlags(WF_COMPONENTS))
            {
                // Components are prefixed by their count. Each is tagged with its runtime type's
                // short name, which Deserialize resolves through TypeCatalog.
                writer.Write(Components.Count);
                foreach (ItemBehavior ib in Components)
                {
                    writer.Write(ib.GetType().Name);
                    ib.Serialize(writer, ctx);
                }
            }
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            if (HasFlags(WF_ID)) Id = EntityId.Deserialize(reader);
            if (HasFlags(WF_TYPE)) TypeData = Datablock.DeserializeReference<ItemTypeData>(reader, ctx);
            if (HasFlags(WF_QUANTITY)) Quantity = reader.ReadInt32();
            if (HasFlags(WF_POSITION))
            {
                float x = reader.ReadSingle();
                float y = reader.ReadSingle();
                float z = reader.ReadSingle();

                Position = new Vector3(x, y, z);
            }
            if (HasFlags(WF_COMPONENTS))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string typeName = reader.ReadString();
                    // An unknown name throws. There is no length prefix, so the component's bytes
                    // can't be skipped without knowing its format.
                    Type type = TypeCatalog.GetType<ItemBehavior>(typeName) ?? throw new InvalidDataException("Could not find type in ItemBehavior type catalog: \"" + typeName + "\"");

                    // An existing component of that type is reused and overwritten, so reading
                    // into an item that already has it adds no duplicate. Otherwise a new one is
                    // built with a parameterless constructor and attached before its data is read.
                    ItemBehavior component = GetComponent(type);
                    if (component is null)
                    {
                        component = (ItemBehavior)Activator.CreateInstance(type);
                        AddComponent(component);
                    }

                    component.Deserialize(reader, ctx);
                }
            }
        }

        public Item Copy()
        {
            SerializationContext ctx = SerializationContext.Copy;

            // This constructor gives the clone a new ID from EntityId.New.
            Item clone = new Item(TypeData);
            EntityId cloneId = clone.Id;

            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // The writer and reader share one MemoryStream. Rewinding to position 0 lets
                    // the clone read back exactly what this item just wrote.
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        Serialize(writer, ctx);

                        ms.Position = 0;

                        clone.Deserialize(reader, ctx);
                        // Deserialize replaces Id when the ID flag is set under the copy context,
                        // so the clone's own new Id is put back afterwards.
                        clone.Id = cloneId;

                        return clone;
                    }
                }
            }
        }

        public override void GetInteractionOptions(List<UnitInteractionOption> options)
        {
            base.GetInteractionOptions(options);
            // Each behavior adds its options after the base options.
            foreach (ItemBehavior ib in components) ib.GetInteractionOptions(options);
        }

        #region ComponentCollection wrappers
        public void AddComponent(ItemBehavior component) => Components.AddComponent(component);
        public T AddComponent<T>() where T : ItemBehavior, new() => Components.AddComponent<T>();
        public bool RemoveComponent(ItemBehavior component) => Components.RemoveComponent(component);
        public T GetComponent<T>() where T : ItemBehavior => Components.GetComponent<T>();
        public ItemBehavior GetComponent(Type type) => Components.GetComponent(type);
        public T GetRequiredComponent<T>(bool addIfMissing = false) where T : ItemBehavior, new() => Components.GetRequiredComponent<T>(addIfMissing);
        public bool HasComponent<T>() where T : ItemBehavior => Components.HasComponent<T>();
        public bool HasComponent(ItemBehavior component) => Components.HasComponent(component);
        public T[] GetComponents<T>() where T : ItemBehavior => Components.GetComponents<T>();
        public void RemoveComponents<T>() where T : ItemBehavior => Components.RemoveComponents<T>();
        #endregion
    }

    public abstract class ItemBehavior
    {
        public event Action<Item, Item> ItemChanged;
        private Item item;

        public Item Item
        {
            get => item;
            set
            {
                // Besides skipping no-op assignments, this early return ends the re-entry that
                // occurs when the collection's ComponentAdded handler sets Item back to the same
                // item.
                if (item == value) return;

                Item old = item;
                // The HasComponent checks avoid calling the collection again when it already
                // reflects the change, as when the assignment came from its own handler.
                if (old is not null && old.HasComponent(this)) old.RemoveComponent(this); // remove from old item if applicable
                item = value;
                if (item is not null && !item.HasComponent(this)) item.AddComponent(this); // add to new item if applicable

                // raise event
                ItemChanged?.Invoke(old, item);
            }
        }

        /// <summary>
        /// The base Serialize writes no bytes and the base Deserialize reads none. A behavior
        /// without overrides therefore keeps the stream aligned and only logs a warning on write.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            Debug.LogWarning("Item behavior " + GetType().Name + ".Serialize not implemented", null);
        }

        public virtual void Deserialize(BinaryReader reader, SerializationContext ctx) { }

        public virtual void GetInteractionOptions(List<UnitInteractionOption> options) => UnitInteractionOption.GetInteractionOptions(this, options);
    }

    public class ItemTypeData : Datablock
    {
        /// <summary>
        /// These annotations state length bounds as metadata; nothing in this class checks them.
        /// </summary>
        [MinLength(1), MaxLength(32)] public string SingularName = "item";
        [MinLength(1), MaxLength(32)] public string PluralName = "items";
        [MinLength(1), MaxLength(3)] public string Article = "an";
        [MinLength(1), MaxLength(256), Display(Description = "A short blurb describing the item to an observer, should not exceed a long sentence.")] public string ExamineDescription = "";
        [MinLength(1), MaxLength(4096), DisplayFormat(), StringLength(4096, MinimumLength = 1)] public string LongDescription = "";
        [MaxLength(64)] public string Image = "";
        public float Weight = 1f;
        public bool IsStackable = false;

        public SoundsCollection Sounds => sounds;

        private readonly SoundsCollection sounds = new();

        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            // The fields are written in exactly the order OnDeserialize reads them; adding a field
            // means changing both methods at the same position.
            writer.Write(SingularName);
            writer.Write(PluralName);
            writer.Write(Article);
            writer.Write(ExamineDescription);
            writer.Write(LongDescription);
            writer.Write(Image);
            writer.Write(Weight);
            writer.Write(IsStackable);

            Sounds.Serialize(writer, ctx);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            SingularName = reader.ReadString();
            PluralName = reader.ReadString();
            Article = reader.ReadString();
            ExamineDescription = reader.ReadString();
            LongDescription = reader.ReadString();
            Image = reader.ReadString();
            Weight = reader.ReadSingle();
            IsStackable = reader.ReadBoolean();

            // Sounds are read last, matching their position at the end of OnSerialize.
            Sounds.Deserialize(reader, ctx);
        }
    }
}
