/*
 * Unit behavior for a player character that holds its name, sex, avatar, quest stages and
 * key-value data, and writes them in a versioned binary layout. Examine answers a client command.
 * It reads an entity id, picks a description by the entity's type (unit, tile feature, item or
 * other) and sends the description back as an examine message. UpdateAvatar sets or clears the
 * avatar's armor slot from the unit's best armor, then notifies local listeners and the world.
 */
using System;
using System.IO;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Server;
using VoidKingdoms.Net.Events;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Behavior for units that are playable characters.
    /// </summary>
    public class PlayerCharacter : UnitBehavior, IExpressSex, ICharacter
    {
        /// <summary>
        /// Written as the leading Int32 of the serialized layout.
        /// </summary>
        private const int VERSION = 0;

        public const string DEFAULT_NAME = "New Character";

        public bool IsPlayer => true;

        public bool IsNpc => false;

        /// <summary>
        /// The name of the player character.
        /// <br>Should be unique on all servers that this player character enters!</br>
        /// </summary>
        public string Name { get; set; } = DEFAULT_NAME;

        public Sex Sex { get; set; }

        /// <summary>
        /// The avatar data of this character.
        /// </summary>
        public Avatar Avatar { get; set; } = new Avatar();

        /// <summary>
        /// The quest stage data of this character.
        /// </summary>
        public QuestDataManager QuestData { get; private set; } = new QuestDataManager();

        /// <summary>
        /// A generic player data manager containing key-value pairs.
        /// </summary>
        public PlayerDataManager PlayerData { get; private set; } = new PlayerDataManager();

        /// <summary>
        /// Fired when the avatar of this character has been updated.
        /// </summary>
        public event Action? AvatarUpdated;

		public override void Serialize(BinaryWriter writer, SerializationContext ctx)
		{
            // The order must match Deserialize: version, name, sex as one byte, avatar, quest
            // stages, then player data.
            writer.Write(VERSION);

            writer.Write(Name);
            writer.Write((byte)Sex);

            Avatar.Serialize(writer, ctx);

            QuestData.Serialize(writer, ctx);
            PlayerData.Serialize(writer, ctx);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
		{
            // Reading the version keeps the stream aligned with what Serialize wrote.
            int version = reader.ReadInt32();

            Name = reader.ReadString();
            Sex = (Sex)reader.ReadByte();

            Avatar.Deserialize(reader, ctx);

            // Both managers load entries through SetStage and SetString, which merge into any
            // existing entries instead of replacing them; PlayerData also raises ValueChanged for
            // each key it reads.
            QuestData.Deserialize(reader, ctx);
            PlayerData.Deserialize(reader, ctx);
        }

        [Command]
        public void Examine(CommandToServer command)
        {
            string? description = null;

            var reader = command.Reader;
            var entityId = EntityId.Deserialize(reader);
            var entityType = EntityId.GetEntityIdType(entityId);

            if(entityType == typeof(Unit))
            {
                var unit = World?.UnitManager.GetUnit(entityId);
                if (unit != null)
                {
                    var character = unit.Character;
                    // The sex stays null for units without a character, which makes %S fall back
                    // to "It".
                    Sex? sex = character?.Sex;
                    // Only player characters are named; any other unit is described by its type's
                    // examine text.
                    if (character != null && character.IsPlayer)
                        description = "It's " + character.Name + "!";
                    else
                        description = unit.TypeData.ExamineDescription;

                    var health = unit.Health;
                    if (health != null)
                        description += Pronouns.FormatPronouns(" %S appears to be " + health.GetConditionString() + ".", subjectSex: sex);
                }
            }
            else if(typeof(TileFeature).IsAssignableFrom(entityType))
            {
                var tileFeature = World?.TileFeatureManager.GetTileFeature(entityId);
                // A custom examine message takes priority over the feature type's description.
                if (tileFeature is ICustomExamineMessage custom)
                    description = custom.GetDescription();
                else if (tileFeature != null)
                    description = tileFeature.TypeData.ExamineDescription;
                else if (entityType != null)
                    description = "It's a tile feature of type " + entityType?.Name + ".";
                else
                    description = "It's an unknown type of tile feature.";
            }
            else if(typeof(Item).IsAssignableFrom(entityType))
            {
                // The examiner's own inventory is searched before the world's item manager.
                var item = Unit.Inventory.GetItem(entityId) ?? World?.ItemManager.GetItem(entityId);
                if (item == null)
                {
                    Debug.LogWarning(Unit.Name + " could not find item with ID " + entityId.ToString());
                    description = "It's an unknown type of item.";
                }
                else description = item.TypeData.ExamineDescription;
            }
            else description = "It's an entity of type " + (entityType?.Name ?? "unknown") + ".";

            // The fallback text is sent when the unit branch resolves no unit, including when
            // World is null, which leaves description null.
            command.Client.SendMessage(description ?? "Couldn't find anything to inspect.", "examine");
        }

        public void UpdateAvatar()
        {
            var armor = UnitCombat.GetBestArmor(Unit);
            // AvatarOptionName is used as a format string in which {0} becomes the sex name. For
            // example, "Plate{0}" with Male gives "PlateMale".
            if (armor != null && !string.IsNullOrWhiteSpace(armor.AvatarOptionName))
                Avatar.Layers["Armor"] = string.Format(armor.AvatarOptionName, Sex.ToString());
            else
                Avatar.Layers.Remove("Armor");

            // Listeners run only after the armor slot has changed. The world then receives an
            // event that carries this unit's id.
            AvatarUpdated?.Invoke();

            World?.AddEvent(new UnitImageUpdatedEvent()
            {
                UnitId = Unit.Id,
            });
        }
    }
}
