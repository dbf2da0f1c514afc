/*
 * World identifier made of three keywords, named by joining them with single spaces. It is
 * serialized as the WORLD_KEYWORDS byte followed by the three strings in order. Equality and
 * hashing use all three keywords, so a newly built identifier can find a stored world in a
 * dictionary.
 */
using System;
using System.IO;

namespace VoidKingdoms.Game
{
    public class WorldKeywords : IWorldIdentifier
    {
        public WorldKeywords(string keywordA, string keywordB, string keywordC)
        {
            KeywordA = keywordA;
            KeywordB = keywordB;
            KeywordC = keywordC;
        }

        /// <summary>
        /// The keywords are settable, so changing them on an identifier already used as a
        /// dictionary key changes its hash and later lookups for it will miss.
        /// </summary>
        public string KeywordA { get; set; }
        public string KeywordB { get; set; }
        public string KeywordC { get; set; }

        public string Name { get => string.Join(" ", new[] { KeywordA, KeywordB, KeywordC }); }

        public WorldKeywords() : this("", "", "") { }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(IWorldIdentifier.WORLD_KEYWORDS);
            writer.Write(KeywordA);
            writer.Write(KeywordB);
            writer.Write(KeywordC);
        }

        public override bool Equals(object obj)
        {
            var other = obj as WorldKeywords;

            // Any object that is not a WorldKeywords compares unequal, whatever its name.
            if (other == null)
                return false;

            return KeywordA == other.KeywordA && KeywordB == other.KeywordB && KeywordC == other.KeywordC;
        }

        public override int GetHashCode() => HashCode.Combine(KeywordA, KeywordB, KeywordC);

        public override string ToString() => Name;
    }
}
