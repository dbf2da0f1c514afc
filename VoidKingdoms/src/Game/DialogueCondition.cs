/*
 * Wraps a validity check and an optional failure callback so they can be used as a dialogue
 * condition. Both are called with the dialogue provider and the interaction, and IsValid simply
 * returns whatever the check returns.
 */
using System;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// A condition which uses a <see cref="Func{T, TResult}"/> taking an <see cref="UnitInteractAction"/> to check for validity.
    /// </summary>
    public class DialogueCondition : IDialogueCondition
    {
        private readonly Func<IDialogueProvider, UnitInteractAction, bool> isValidFunction;
        private readonly Action<IDialogueProvider, UnitInteractAction> processInvalidMethod;

        public DialogueCondition(Func<IDialogueProvider, UnitInteractAction, bool> isValidFunction, Action<IDialogueProvider, UnitInteractAction> processInvalidMethod = null)
        {
            this.isValidFunction = isValidFunction;
            this.processInvalidMethod = processInvalidMethod;
        }

        public bool IsValid(IDialogueProvider dialogueProvider, UnitInteractAction interaction) => isValidFunction(dialogueProvider, interaction);

        public void ProcessInvalid(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            // When no failure callback was given, an invalid result does nothing here, and any
            // reaction is left to the caller.
            processInvalidMethod?.Invoke(dialogueProvider, interaction);
        }
    }
}
