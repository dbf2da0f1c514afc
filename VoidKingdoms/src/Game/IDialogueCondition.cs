/*
 * Checks whether a dialogue interaction is valid for a provider, and handles the case where it is
 * not.
 */
using VoidKingdoms.Game;

namespace VoidKingdoms.Game
{
    public interface IDialogueCondition
    {
        bool IsValid(IDialogueProvider dialogueProvider, UnitInteractAction interaction);
        void ProcessInvalid(IDialogueProvider dialogueProvider, UnitInteractAction interaction);
    }
}
