/*
 * Identifier for a world known by a single name, serialized as the SPECIAL_WORLD_NAME byte
 * followed by the name. Two values are equal when their names match, which lets a newly built one
 * find a stored world in a dictionary.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace VoidKingdoms.Game
{
    public readonly struct SpecialWorldName : IWorldIdentifier
    {
        public SpecialWorldName(string name) => Name = name;

        public string Name { get; }

        public void Serialize(BinaryWriter writer) { writer.Write(IWorldIdentifier.SPECIAL_WORLD_NAME); writer.Write(Name); }

        public override bool Equals(object obj) =>
            obj is not SpecialWorldName sp ? false :
            Name == sp.Name;

        public override int GetHashCode() => Name.GetHashCode();

        public override string ToString() => Name;
    }
}
