using System;
using System.Collections.Concurrent;
using System.IO;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Allows for storing key-value pairs as generic player character data.
    /// </summary>
    public class PlayerDataManager : ISerializable
    {
        private readonly ConcurrentDictionary<string, string> data = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Gets the internal data dictionary.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<string, string> Data => data;

        public event Action<string>? ValueChanged;

        /// <summary>
        /// Gets a string value stored under the specified key.
        /// </summary>
        /// <param name="key">The key to look for in this data manager.</param>
        /// <returns><c>null</c> if the key does not exist.</returns>
        public string? GetString(string key)
        {
            return data.TryGetValue(key, out string? v) ? v : null;
        }

        /// <summary>
        /// Sets or updates a string value to the specified key.
        /// </summary>
        public void SetString(string key, string strValue)
        {
            // Both the add and update paths store strValue, so this is a plain overwrite;
            // ValueChanged fires even when the value is unchanged.
            data.AddOrUpdate(key, strValue, (a, value) => strValue);
            ValueChanged?.Invoke(key);
        }

        /// <summary>
        /// Gets an integer value stored under the specified key.
        /// </summary>
        /// <param name="key">The key to look for in this data manager.</param>
        /// <returns><c>null</c> if the key does not exist.</returns>
        public int? GetInteger(string key)
        {
            // A missing key or any non-integer text both give null.
            return int.TryParse(GetString(key), out int i) ? i : (int?)null;
        }

        /// <summary>
        /// Sets or updates an integer value to the specified key.
        /// </summary>
        public void SetInteger(string key, int value) => SetString(key, value.ToString());

        /// <summary>
        /// Gets a boolean value stored under the specified key.
        /// </summary>
        /// <param name="key">The key to look for in this data manager.</param>
        /// <returns><c>null</c> if the key does not exist.</returns>
        public bool? GetBoolean(string key)
        {
            // Only text bool.TryParse accepts, such as "True" or "false", reads back as a boolean;
            // SetBoolean writes "True"/"False".
            return bool.TryParse(GetString(key), out bool b) ? b : (bool?)null;
        }

        /// <summary>
        /// Sets or updates a boolean value to the specified key.
        /// </summary>
        public void SetBoolean(string key, bool value) => SetString(key, value.ToString());

        /// <summary>
        /// Clears any data stored under the given key.
        /// </summary>
        /// <param name="key">The key to clear.</param>
        /// <returns><c>true</c> if the key existed.</returns>
        public bool Clear(string key)
        {
            // ValueChanged fires only when a key was actually removed.
            bool removed = data.TryRemove(key, out _);
            if (removed)
                ValueChanged?.Invoke(key);
            return removed;
        }

        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // Format is a count followed by key/value string pairs; Deserialize reads the same
            // order.
            writer.Write(data.Count);
            foreach (var entry in data)
            {
                writer.Write(entry.Key);
                writer.Write(entry.Value);
            }
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                // Loading goes through SetString, so existing keys are kept or overwritten, not
                // cleared, and ValueChanged fires once per entry.
                SetString(key, value);
            }
        }
    }
}
