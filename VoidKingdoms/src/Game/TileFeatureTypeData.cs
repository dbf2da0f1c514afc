/*
 * Holds the examine text shared by one kind of tile feature, written and read back as a single
 * string.
 */
using System.IO;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// The data shared by tile features of one kind.
    /// </summary>
    public class TileFeatureTypeData : Datablock
    {
        /// <summary>
        /// Starts empty rather than null, because BinaryWriter.Write(string) throws on null.
        /// </summary>
        public string ExamineDescription { get; set; } = string.Empty;

        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(ExamineDescription);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            ExamineDescription = reader.ReadString();
        }
    }
}
