/*
 * Dialogue node that says one fixed line and then runs the base node's processing.
 */
namespace VoidKingdoms.Game
{
    public class SingleLineReader : DialogueNode
    {
        public string Line { get; set; }

        public SingleLineReader(string line, string keyword, string label = null)
        :   base(keyword, label)
        {
            Line = line;
        }

        protected override void OnProcessInteraction(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            // The line is said before the base step, so any follow-up from the base comes after
            // it.
            Say(dialogueProvider, interaction, Line);
            base.OnProcessInteraction(dialogueProvider, interaction);
        }
    }
}
