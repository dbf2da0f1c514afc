/*
 * Holds three fixed lists of ten words, one for each keyword position. It checks that a world's
 * three keywords each come from the list for their own position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VoidKingdoms.Game
{
    public class KeywordLists
    {
        public List<string> ListA { get; } = new List<string>(10)
        {
            "Blissful", "Calm", "Halcyon", "Placid", "Tumultuous", "Sinister", "Foreboding", "Treacherous", "Perilous", "Cataclysmic"
        };

        public List<string> ListB { get; } = new List<string>(10)
        {
            "Barren", "Desolate", "Stark", "Austere", "Arid", "Verdant", "Fertile", "Bountiful", "Luxuriant", "Edenic"
        };

        public List<string> ListC { get; } = new List<string>(10)
        {
            "Oasis", "Altar", "Wraith", "Labyrinth", "Vortex", "Furnace", "Sanctum", "Bulwark", "Pinnacle", "Phantom"
        };

        /// <summary>
        /// Matching is exact and case-sensitive through string equality, so "calm" fails for ListA.
        /// The lists are mutable, and the check reads their current contents.
        /// </summary>
        public bool CheckKeywordsValid(WorldKeywords worldKeywords) =>
            ListA.Contains(worldKeywords.KeywordA) &&
            ListB.Contains(worldKeywords.KeywordB) &&
            ListC.Contains(worldKeywords.KeywordC);
    }
}
