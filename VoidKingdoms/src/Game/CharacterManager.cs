using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Manages player characters. Contains logic to load and save characters from the server's file system.
    /// </summary>
    public class CharacterManager
    {
        /// <summary>
        /// Each character is stored as "Characters/&lt;name&gt;.vkcharacter", so the name must be
        /// usable as a file name and is the only key on disk.
        /// </summary>
        private static readonly string characterDataDirectory = "Characters";
        private static readonly string characterDataExtension = ".vkcharacter";

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly DataFileManager dataFileManager;
        /// <summary>
        /// Loaded characters keyed by name; Save, Load and Delete keep this in step with the files.
        /// </summary>
        private readonly Dictionary<string, PlayerCharacter> characters;
        private SerializationContext? ctx;

        public CharacterManager(DataFileManager dataFileManager)
        {
            this.dataFileManager = dataFileManager;
            characters = new Dictionary<string, PlayerCharacter>();
        }

        /// <summary>
        /// Gets the file name of the character data file for the given character name.
        /// <br>This does not check whether it exists.</br>
        /// </summary>
        /// <param name="username">The name of the character.</param>
        /// <returns>The file name of the character data file.</returns>
        private string GetCharacterFileName(string username) => Path.Combine(characterDataDirectory, username + characterDataExtension);

        /// <summary>
        /// Gets all characters in the character manager.
        /// </summary>
        public IReadOnlyDictionary<string, PlayerCharacter> Characters => characters;

        /// <summary>
        /// Sets the context used during serialization and deserialization.
        /// </summary>
        public void SetSerializationContext(SerializationContext ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// Save and Load require a context because deserializing the unit type reference needs one.
        /// </summary>
        private void RequireSerializationContext()
        {
            if (ctx == null)
                throw new InvalidOperationException("A serialization context must be set before using this method");
        }

        /// <summary>
        /// Tries to fetch the player character by the given name.
        /// </summary>
        /// <param name="username">The name of the player character.</param>
        /// <returns>A <see cref="PlayerCharacter"/>, or <c>null</c> if there is no loaded character.</returns>
        public PlayerCharacter? Fetch(string username)
        {
            // ContainsKey and the indexer do two lookups; whitespace names return null without
            // touching the dictionary.
            if (string.IsNullOrWhiteSpace(username) || !characters.ContainsKey(username))
                return null;
            return characters[username];
        }

        /// <summary>
        /// Tries to fetch the player character by the given entity ID.
        /// </summary>
        /// <param name="id">The entity ID of the player character.</param>
        /// <returns>A <see cref="PlayerCharacter"/>, or <c>null</c> if there is no loaded character.</returns>
        public PlayerCharacter? FetchById(EntityId id) => characters.Values.FirstOrDefault(character => character.Unit.Id == id);

        /// <summary>
        /// Determines if the character with the specified name exists and has been loaded.
        /// </summary>
        public bool Exists(string username) => !string.IsNullOrWhiteSpace(username) && Fetch(username) != null;

        /// <summary>
        /// Saves a character to the server's file system.
        /// </summary>
        public void Save(PlayerCharacter character)
        {
            RequireSerializationContext();
            using var ms = new MemoryStream();
            using var writer = new BinaryWriter(ms);

            // Metadata is written before the unit because Load needs its id and type to construct
            // the Unit before reading the unit data.
            var metaData = new CharacterMetaData(character);
            metaData.Serialize(writer, ctx);

            character.Unit.Serialize(writer, ctx);

            string fileName = GetCharacterFileName(character.Name);
            dataFileManager.WriteFile(fileName, ms.ToArray());

            // A different object saved under a cached name replaces the cached one; SaveAll's own
            // saves leave the cache it walks untouched.
            if (Fetch(character.Name) != character)
                characters[character.Name] = character;
        }

        /// <summary>
        /// Saves all loaded characters to the server's file system.
        /// </summary>
        public void SaveAll()
        {
            foreach (var character in characters.Values)
                Save(character);
        }

        /// <summary>
        /// Loads a character from the server's file system.
        /// <br></br>
        /// <para>Needs to manually be loaded onto the <see cref="World"/> afterwards.</para>
        /// </summary>
        /// <param name="characterName">The name of the character to load.</param>
        /// <param name="metaData">The retrieved meta data of the character.</param>
        /// <returns>The <see cref="PlayerCharacter"/> behavior associated with the loaded character, or null if the character data file was not found.</returns>
        public PlayerCharacter? Load(string characterName, out CharacterMetaData metaData)
        {
            RequireSerializationContext();
            // metaData is null when the file is missing; callers must check the returned character
            // first.
            metaData = null!;

            string fileName = GetCharacterFileName(characterName);
            if (!dataFileManager.FileExists(fileName))
                return null;            

            byte[] bytes = dataFileManager.ReadFile(fileName);
            using var ms = new MemoryStream(bytes);
            using var reader = new BinaryReader(ms);

            metaData = CharacterMetaData.Deserialize(reader, ctx);

            var unit = new Unit(metaData.Id, metaData.TypeData);
            unit.Deserialize(reader, ctx);

            var character = unit.GetRequiredComponent<PlayerCharacter>();
            // The cache is keyed by the name read from the file, which can differ from
            // characterName if the file was renamed.
            characters[character.Name] = character;
            return character;
        }

        /// <summary>
        /// Loads all characters from the server's file system.
        /// </summary>
        public List<PlayerCharacter> LoadAll(Action<PlayerCharacter, CharacterMetaData> onLoad, Action<string, Exception>? onError = null)
        {
            var loadedCharacters = new List<PlayerCharacter>();

            // The file name without extension becomes the character name passed to Load.
            string[] files = dataFileManager.GetRelativeFilePaths(characterDataDirectory, "*" + characterDataExtension, false);
            foreach (var file in files)
            {
                // A failure in one file is handed to onError and loading continues; without
                // onError the failure is silently skipped.
                try
                {
                    var charName = Path.GetFileNameWithoutExtension(file);
                    var character = Load(charName, out var metaData);
                    if (character != null)
                    {
                        onLoad(character, metaData);
                        loadedCharacters.Add(character);
                    }
                    else
                    {
                        Debug.LogWarning("Character file not found: " + file);
                    }
                }
                catch (Exception ex)
                {
                    onError?.Invoke(file, ex);
                }
            }

            return loadedCharacters;
        }

        /// <summary>
        /// Deletes the character with the specified name.
        /// </summary>
        /// <param name="username">The name of the character.</param>
        /// <returns><c>true</c> if the character has successfully been deleted.</returns>
        public bool Delete(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
                return false;

            string fileName = GetCharacterFileName(username);
            // The file is deleted even if the character is not loaded; the result only reports
            // whether it was in the cache.
            dataFileManager.DeleteFile(fileName);

            return characters.Remove(username);
        }
    }
}
