/*
 * Holds a keyword and a label as two strings and writes or reads them with a binary writer and
 * reader; neither method uses the context argument.
 */
using System;
using System.IO;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    public class DialogueOption : ISerializable
    {
        public string Keyword
        {
            get => keyword;
            set => keyword = value;
        }

        public string Label
        {
            get => label;
            set => label = value;
        }

        private string keyword = String.Empty;
        private string label = String.Empty;

        /// <summary>
        /// Keyword is written before label, and Deserialize must read them back in that same order.
        /// </summary>
        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(keyword);
            writer.Write(label);
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            keyword = reader.ReadString();
            label = reader.ReadString();
        }
    }
}
