/*
 * Holds the header saved ahead of a character's unit data: its entity id, unit type and world.
 * Serialize writes these three fields in order, and Deserialize reads them back through the second
 * constructor. This lets a reader build the Unit before reading its body.
 */
using System.IO;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    public class CharacterMetaData
    {
        public EntityId Id { get; private set; }

        public UnitTypeData TypeData { get; private set; }

        public IWorldIdentifier WorldIdentifier { get; private set; }

        public CharacterMetaData(PlayerCharacter character)
        {
            Id = character.Unit.Id;
            TypeData = character.Unit.TypeData;
            // A character outside any world records NoWorldIdentifier.Instance, so the identifier
            // is never null when it is serialized.
            WorldIdentifier = character.World?.Identifier ?? NoWorldIdentifier.Instance;
        }

        public CharacterMetaData(EntityId id, UnitTypeData unitTypeData, IWorldIdentifier worldIdentifier)
        {
            Id = id;
            TypeData = unitTypeData;
            WorldIdentifier = worldIdentifier;
        }

        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            Id.Serialize(writer);
            // The unit type is written by its name and read back with
            // Datablock.DeserializeReference, so the two sides must stay in step.
            writer.Write(TypeData.Name);
            WorldIdentifier.Serialize(writer);
        }

        public static CharacterMetaData Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            var id = EntityId.Deserialize(reader);
            var unitTypeData = Datablock.DeserializeReference<UnitTypeData>(reader, ctx)!;
            var worldIdentifier = IWorldIdentifier.Deserialize(reader);

            return new CharacterMetaData(id, unitTypeData, worldIdentifier);
        }
    }
}
