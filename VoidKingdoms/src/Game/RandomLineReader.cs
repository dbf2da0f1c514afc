/*
 * Dialogue node that says one line picked at random from its list and then runs the base node's
 * processing. With no lines it gives the stock nothing-to-say reply and skips the base step.
 */
using System;
using System.Collections.Generic;

namespace VoidKingdoms.Game
{
    public class RandomLineReader : DialogueNode
    {
        public List<string> Lines => lines;

        private readonly List<string> lines = new List<string>();

        public RandomLineReader(string keyword, string label = null, params string[] lines)
        :   base(keyword, label)
        {
            this.lines.AddRange(lines);
        }

        protected override void OnProcessInteraction(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            if (lines.Count == 0)
            {
                NothingToSay(dialogueProvider, interaction);
            }
            else
            {
                // Next(Count) returns 0 to Count-1, so any line can come up, including the same
                // line twice in a row.
                Say(dialogueProvider, interaction, lines[rng.Next(lines.Count)]);
                base.OnProcessInteraction(dialogueProvider, interaction);
            }
        }

        private static readonly Random rng = new Random();
    }
}
