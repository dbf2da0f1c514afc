/*
 * Callback signature receiving a dialogue provider and the interaction being processed.
 */
using VoidKingdoms.Game;

namespace VoidKingdoms.Game
{
    public delegate void DialogueProcessedEvent(IDialogueProvider dialogueProvider, UnitInteractAction interaction);
}
