/*
 * Identifies a world and reads or writes that identity in binary form. Each implementation writes
 * one of the three type-byte constants followed by its own strings. Deserialize reads that byte to
 * choose which identifier to rebuild. The no-world case returns one shared instance rather than a
 * new object.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace VoidKingdoms.Game
{
    public interface IWorldIdentifier
    {
        public const byte NONE = 0;
        public const byte WORLD_KEYWORDS = 1;
        public const byte SPECIAL_WORLD_NAME = 2;

        string Name { get; }

        void Serialize(BinaryWriter writer);

        public static IWorldIdentifier Deserialize(BinaryReader reader)
        {
            byte worldType = reader.ReadByte();
            string keywordA, keywordB, keywordC;

            switch (worldType)
            {
                case NONE: return NoWorldIdentifier.Instance;
                // The three strings are read in the order WorldKeywords.Serialize writes them; any
                // type byte other than the three constants throws.
                case WORLD_KEYWORDS:
                    keywordA = reader.ReadString();
                    keywordB = reader.ReadString();
                    keywordC = reader.ReadString();
                    return new WorldKeywords(keywordA, keywordB, keywordC);
                case SPECIAL_WORLD_NAME:
                    string name = reader.ReadString();
                    return new SpecialWorldName(name);
                default:
                    throw new ArgumentException("Could not deserialize unknown world identifier type: " + worldType);
            }
        }
    }
}
