/*
 * Datablock describing a kind of unit: its names, article, descriptions, image, visibility range,
 * sounds and unarmed attack. The unarmed attack is a melee weapon type created on first access,
 * and the Unarmed properties read and write through to it. OnSerialize and OnDeserialize must keep
 * the same field order, ending with the sounds and then the unarmed attack.
 */
using MagnaliumEngine.Data;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace VoidKingdoms.Game
{
    public class UnitTypeData : Datablock
    {
        [MinLength(1), MaxLength(32)]
        public string SingularName = "unit";

        [MinLength(1), MaxLength(32)]
        public string PluralName = "units";

        [MinLength(1), MaxLength(3)]
        public string Article = "a";

        [MinLength(1), MaxLength(256), Display(Description = "A short blurb describing the unit to an observer, should not exceed a long sentence.")]
        public string ExamineDescription = "It's an unremarkable unit.";

        [MinLength(1), MaxLength(4096), DisplayFormat, StringLength(4096, MinimumLength = 1)]
        public string LongDescription = "Most interactions in the world are performed by Units. Both the player's character and non-player characters/creatures are represented as units in the world view.";

        [MinLength(1), MaxLength(64)]
        public string ImageName = string.Empty;

        /// <summary>
        /// World.UpdateVisibleObjects passes this to Grid.GetVisibleTiles as the observing unit's
        /// visibility; the attribute limits it to 0 through 9.
        /// </summary>
        [Range(0, 9)]
        public int VisibilityRange = 1;

        private readonly SoundsCollection sounds = new SoundsCollection();
        private MeleeWeaponTypeData unarmedAttack;

        public override uint Version => 2;

        public SoundsCollection Sounds => sounds;

        /// <summary>
        /// Created once through ??=, so its name comes from Name at first access, and a later
        /// change to Name does not rename the attack.
        /// </summary>
        public MeleeWeaponTypeData UnarmedAttack => unarmedAttack ??= new MeleeWeaponTypeData { Name = Name + ".UnarmedAttack" };
        public DamageType UnarmedDamageType
        {
            get => UnarmedAttack.DamageType;
            set => UnarmedAttack.DamageType = value;
        }

        public float UnarmedMaximumRange
        {
            get => UnarmedAttack.MaximumRange;
            set => UnarmedAttack.MaximumRange = value;
        }

        public TimeSpan UnarmedAttackCooldown
        {
            get => UnarmedAttack.AttackCooldown;
            set => UnarmedAttack.AttackCooldown = value;
        }

        public int UnarmedMinimumDamage
        {
            get => UnarmedAttack.MinimumDamage;
            set => UnarmedAttack.MinimumDamage = value;
        }

        public int UnarmedMaximumDamage
        {
            get => UnarmedAttack.MaximumDamage;
            set => UnarmedAttack.MaximumDamage = value;
        }

        public string UnarmedAttackEffectName
        {
            get => UnarmedAttack.AttackEffectName;
            set => UnarmedAttack.AttackEffectName = value;
        }

        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(SingularName);
            writer.Write(PluralName);
            writer.Write(Article);
            writer.Write(ExamineDescription);
            writer.Write(LongDescription);
            writer.Write(ImageName);
            writer.Write(VisibilityRange);

            sounds.Serialize(writer, ctx);
            // Uses the property rather than the field, so a block whose unarmed attack was never
            // touched still writes a default one for the reader to consume.
            UnarmedAttack.Serialize(writer, ctx);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            SingularName = reader.ReadString();
            PluralName = reader.ReadString();
            Article = reader.ReadString();
            ExamineDescription = reader.ReadString();
            LongDescription = reader.ReadString();
            ImageName = reader.ReadString();
            VisibilityRange = reader.ReadInt32();

            sounds.Deserialize(reader, ctx);
            // Deserializes into the existing or newly created attack object instead of replacing
            // it.
            UnarmedAttack.Deserialize(reader, ctx);
        }
    }
}
