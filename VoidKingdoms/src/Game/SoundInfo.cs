/*
 * Wraps a sound file name as a serializable value that converts implicitly to and from string and
 * compares by file name.
 */
using System.IO;
using MagnaliumEngine.Data;
using VoidKingdoms.Game;

namespace VoidKingdoms.Game
{
    public struct SoundInfo : ISerializable
    {
        public string FileName;

        public readonly void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // A null name is written as an empty string, so after a round trip it reads back empty
            // rather than null.
            writer.Write(FileName ?? string.Empty);
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            FileName = reader.ReadString();
        }

        public readonly override bool Equals(object obj) => (obj is SoundInfo) && ((SoundInfo)obj).FileName == FileName;
        /// <summary>
        /// A null name hashes to 0, which fits with Equals treating two null names as equal.
        /// </summary>
        public readonly override int GetHashCode() => FileName?.GetHashCode() ?? 0;
        public readonly override string ToString() => FileName;
        
        public static implicit operator SoundInfo(string fileName) => new SoundInfo { FileName = fileName };
        public static implicit operator string(SoundInfo soundInfo) => soundInfo.FileName;
    }
}
