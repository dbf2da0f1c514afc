/*
 * Unit behavior for a non-player character that stores a name, a sex and an optional avatar in a
 * versioned binary record. It answers talk interactions through an optional dialogue tree, and its
 * id is the owning unit's id.
 */
using System.IO;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using VoidKingdoms.Game;

namespace VoidKingdoms.Game
{
    public class NonPlayerCharacter : UnitBehavior, IExpressSex, ICharacter, IDialogueProvider
    {
        private const int VERSION = 0;
        
        public const string DEFAULT_NAME = "New Character";
        public string Name { get; set; } = DEFAULT_NAME;
        public bool IsPlayer => false;
        public bool IsNpc => true;
        public EntityId Id => Unit.Id;
        public Sex Sex { get; set; }
        public Avatar Avatar { get; set; }
        public DialogueNode DialogueHandler { get; set; }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
		{
            // A version number leads the record, and Deserialize reads it first to stay aligned
            // with the fields that follow.
            writer.Write(VERSION);

            writer.Write(Name);
            writer.Write((byte)Sex);
            // A presence flag comes before the avatar so the reader knows whether avatar bytes
            // follow.
            writer.Write(Avatar != null);
            Avatar?.Serialize(writer, ctx);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            int version = reader.ReadInt32();

            Name = reader.ReadString();
            Sex = (Sex)reader.ReadByte();
            if (reader.ReadBoolean())
            {
                // An existing avatar instance is reused and filled in place, and one is created
                // only when none exists; a false flag clears the avatar.
                if (Avatar == null)
                    Avatar = new Avatar();

                Avatar?.Deserialize(reader, ctx);
            }
            else
                Avatar = null;
        }

        [Interaction(null)]
        public UnitInteractionResult Talk(UnitInteractAction interaction)
        {
            // Without a dialogue tree the character gives the stock nothing-to-say reply, and the
            // interaction is still reported as a success.
            if (DialogueHandler == null)
                DialogueNode.NothingToSay(this, interaction);
            else
                DialogueHandler.ProcessInteraction(this, interaction);

            return UnitInteractionResult.Success(interaction.Unit);
        }
    }
}
