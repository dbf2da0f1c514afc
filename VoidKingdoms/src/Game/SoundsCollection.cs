/*
 * Picks a random sound from the first of several keys that has a non-empty collection.
 */
using System;
using System.Collections.Generic;
using MagnaliumEngine.Data;
using VoidKingdoms.Game;

namespace VoidKingdoms.Game
{
    public class SoundsCollection : IndexedCollection<SoundInfo>
    {
        private static readonly Random rng = new Random();

        /// <summary>
        /// Keys are tried in order as fallbacks. It returns null when no keys are given or every
        /// key's collection is empty.
        /// </summary>
        public SoundInfo? GetRandomSoundFile(params string[] keys)
        {
            foreach (var key in keys)
            {
                IReadOnlyList<SoundInfo> keyCollection = GetCollection(key);
                if (keyCollection.Count == 0)
                    continue;

                return keyCollection[rng.Next(0, keyCollection.Count)];
            }

            return null;
        }
    }
}
