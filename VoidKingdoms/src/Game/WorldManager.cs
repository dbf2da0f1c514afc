/*
 * Maps world identifiers to worlds. It relies on each identifier's value equality, so a freshly
 * built identifier finds the stored world. A world can be looked up by an identifier, or by a type
 * byte and a name string from which an identifier is rebuilt.
 */
using MagnaliumEngine;
using System;
using System.Collections.Generic;

namespace VoidKingdoms.Game
{
    public class WorldManager
    {
        public IReadOnlyDictionary<IWorldIdentifier, World> Worlds => worlds;

        private readonly Dictionary<IWorldIdentifier, World> worlds = new Dictionary<IWorldIdentifier, World>();

        public World GetWorld(IWorldIdentifier worldIdentifier) => worldIdentifier != null && worlds.ContainsKey(worldIdentifier)
            ? worlds[worldIdentifier]
            : null;

        public World GetWorld(byte worldType, string worldName)
        {
            switch (worldType)
            {
                // NONE returns null rather than looking up a world stored under NoWorldIdentifier.
                case IWorldIdentifier.NONE: return null;
                case IWorldIdentifier.SPECIAL_WORLD_NAME: return GetWorld(new SpecialWorldName(worldName));
                case IWorldIdentifier.WORLD_KEYWORDS:
                    // The keyword form is "A/B/C". Empty segments are dropped, so
                    // "Calm//Arid/Altar" still yields three keywords, while any count other than
                    // three returns null.
                    var keywords = worldName.Split('/', StringSplitOptions.RemoveEmptyEntries);
                    if (keywords.Length != 3) return null;
                    return GetWorld(new WorldKeywords(keywords[0], keywords[1], keywords[2]));
                default: return null;
            }
        }

        public void AddWorld(World world)
        {
            // Dictionary.Add throws if a world with an equal identifier is already present.
            worlds.Add(world.Identifier, world);
        }
    }
}
