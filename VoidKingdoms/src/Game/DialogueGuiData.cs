/*
 * Holds what the dialogue GUI shows: the provider's entity ID, the interaction name, and options
 * that each pair a keyword with a label. Serialize writes these in that order, with the options
 * prefixed by their count.
 */
using MagnaliumEngine.Data;
using System.Collections.Generic;
using System.IO;

namespace VoidKingdoms.Game
{
    public class DialogueGuiData : ISerializable
    {
        private EntityId dialogueProviderId;
        private string interactionName = string.Empty;
        private readonly List<DialogueOption> options = new();

        public EntityId DialogueProviderId { get => dialogueProviderId; set => dialogueProviderId = value; }
        public string InteractionName { get => interactionName; set => interactionName = value; }
        public IList<DialogueOption> Options => options;

        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            dialogueProviderId.Serialize(writer);

            writer.Write(interactionName);

            writer.Write(options.Count);

            // Deserialize reads the same sequence back: ID, name, count, then each option.
            foreach (DialogueOption option in options) option.Serialize(writer, ctx);
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            dialogueProviderId = EntityId.Deserialize(reader);

            interactionName = reader.ReadString();

            // Clearing first makes Deserialize replace the list rather than append to it, so the
            // same instance can be read into more than once.
            options.Clear();

            // The count is read before the loop, so a stream holding zero options leaves the list
            // empty.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                DialogueOption option = new();
                option.Deserialize(reader, ctx);
                options.Add(option);
            }
        }
    }
}
