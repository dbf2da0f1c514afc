/*
 * Dialogue node that takes each unit through its lines in order, keeping a separate next-line
 * index for every unit id. Once a unit has read past the end, the scroll mode decides what happens
 * next. The last line can repeat, the list can start over, or nothing more is said.
 */
using System;
using System.Collections.Generic;

namespace VoidKingdoms.Game
{
    public class ScrollingLineReader : DialogueNode
    {
        public ScrollMode Mode
        {
            get => mode;
            set => mode = value;
        }

        private ScrollMode mode;
        public List<string> Lines => lines;
        public Dictionary<EntityId, int> CurrentLine => currentLine;

        private readonly List<string> lines = new List<string>();
        /// <summary>
        /// Maps a unit id to the index of the next line to say; a unit with no entry starts at 0.
        /// </summary>
        private readonly Dictionary<EntityId, int> currentLine = new Dictionary<EntityId, int>();

        public ScrollingLineReader(string keyword, string label = null, ScrollMode mode = ScrollMode.RepeatLast, params string[] lines)
        :   base(keyword, label)
        {
            this.mode = mode;
            this.lines.AddRange(lines);
        }

        public int GetCurrentLine(EntityId unitId) => currentLine.ContainsKey(unitId) ? currentLine[unitId] : 0;

        protected override void OnProcessInteraction(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            if (lines.Count == 0)
            {
                NothingToSay(dialogueProvider, interaction);
            }
            else
            {
                int nextLine = GetCurrentLine(interaction.Unit.Id);
                if (nextLine >= lines.Count)
                {
                    switch (mode)
                    {
                        case ScrollMode.RepeatLast:
                            nextLine = lines.Count - 1;
                            break;
                        case ScrollMode.Restart:
                            nextLine = 0;
                            break;
                        case ScrollMode.Stop:
                            NothingToSay(dialogueProvider, interaction);
                            // Stop returns before Say and before the base step, and leaves the
                            // stored index as it was.
                            return;
                    }
                }

                Say(dialogueProvider, interaction, lines[nextLine]);
                // Stores one past the line just said. In RepeatLast this stays at Count, so every
                // later visit says the last line again.
                currentLine[interaction.Unit.Id] = nextLine + 1;
                base.OnProcessInteraction(dialogueProvider, interaction);
            }
        }
    }
}
