/*
 * Builds 64-bit identifiers from eight cryptographically random bytes, with one byte replaced by a
 * type code taken from a fixed table of six entity types. New writes the code into the first byte,
 * and GetEntityIdType maps that byte back to a type. Ids convert to and from ulong and uppercase
 * hex strings. They compare equal by value to ulongs, hex strings or other ids. Serialization
 * stores the hex string form.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Globalization;

namespace VoidKingdoms.Game
{
    public readonly struct EntityId
    {
        private static readonly RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();
        private static readonly Dictionary<Type, byte> entityTypeIds = new Dictionary<Type, byte>
        {
            { typeof(World), 1 },
            { typeof(Grid), 2 },
            { typeof(GridTile), 3 },
            { typeof(TileFeature), 4 },
            { typeof(Unit), 5 },
            { typeof(Item), 6 },
        };

        public static IReadOnlyDictionary<Type, byte> EntityTypeIds => entityTypeIds;

        public static Type GetEntityIdType(EntityId id)
        {
            // The cast keeps the lowest eight bits, which BitConverter fills from data[0] on a
            // little-endian machine, so this reads back the code New wrote. An unknown code
            // returns null.
            byte rawType = (byte)id.Value;
            foreach (var kv in EntityTypeIds)
            {
                if (kv.Value == rawType)
                    return kv.Key;
            }

            return null;
        }

        public static EntityId New<T>()
        {
            byte[] data = new byte[8];
            randomNumberGenerator.GetBytes(data);

            // The random fill has already run, but an unlisted T throws ArgumentException here
            // before any id is returned.
            if (!EntityTypeIds.ContainsKey(typeof(T)))
                throw new ArgumentException($"Invalid entity type, no type ID prefix defined: {typeof(T).Name}");

            data[0] = EntityTypeIds[typeof(T)];

            return new EntityId(BitConverter.ToUInt64(data, 0));
        }

        /// <summary>
        /// Parses bare hex digits with no 0x prefix; invalid text throws here, whereas Equals uses
        /// TryParse and just answers false.
        /// </summary>
        public static EntityId FromHexString(string hexStrValue) => new EntityId(UInt64.Parse(hexStrValue, NumberStyles.AllowHexSpecifier));

        public readonly ulong Value;
        public EntityId(ulong value) => Value = value;

        public static explicit operator EntityId(ulong value) => new EntityId(value);
        public static explicit operator ulong(EntityId id) => id.Value;
        public static explicit operator EntityId(string hexStrValue) => FromHexString(hexStrValue);
        public static explicit operator string(EntityId id) => id.ToString();
        
        /// <summary>
        /// Uppercase hex without leading zeros, so a value of 255 gives "FF", which FromHexString
        /// reads back to 255.
        /// </summary>
        public override string ToString() => Value.ToString("X");
        public override int GetHashCode() => Value.GetHashCode();
        
        public override bool Equals(object obj)
        {
            // Null and any type other than ulong, string or EntityId are unequal; == and != route
            // through this method too.
            if (obj == null || (!(obj is ulong) && !(obj is string) && !(obj is EntityId)))
                return false;

            if (obj is ulong rawValue)
                return Value == rawValue;

            // A string that is not valid hex counts as unequal rather than throwing.
            if (obj is string hexStrValue)
                return UInt64.TryParse(hexStrValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong parsed) && Value == parsed;

            var id = (EntityId)obj;
            return Value == id.Value;
        }

        public static bool operator == (EntityId a, EntityId b) => a.Equals(b);
        public static bool operator != (EntityId a, EntityId b) => !a.Equals(b);
        
        /// <summary>
        /// Writes the hex string rather than the eight raw bytes; Deserialize parses it back
        /// through the explicit string conversion.
        /// </summary>
        public void Serialize(BinaryWriter writer) => writer.Write(this.ToString());
        public static EntityId Deserialize(BinaryReader reader) => (EntityId)reader.ReadString();
    }
}
