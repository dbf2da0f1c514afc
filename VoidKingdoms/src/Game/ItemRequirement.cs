/*
 * Dialogue condition that holds when the interacting unit's inventory has at least a set count of
 * a named item type. When it fails, it answers with its own line or a default refusal.
 */
using System;

namespace VoidKingdoms.Game
{
    public class ItemRequirement : IDialogueCondition
    {
        private string itemTypeName;
        private int quantity;
        private string insufficientItemsLine;

        public ItemRequirement(string itemTypeName, int quantity = 1, string insufficientItemsLine = null)
        {
            this.itemTypeName = itemTypeName;
            this.quantity = quantity;
            this.insufficientItemsLine = insufficientItemsLine;
        }

        public string ItemTypeName => itemTypeName;
        public int Quantity => quantity;

        public bool IsValid(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            // Quantity defaults to 1, so a requirement built from just a name needs one item of
            // that type.
            return interaction.Unit.Inventory.GetItemCount(itemTypeName) >= quantity;
        }

        public void ProcessInvalid(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            // A null, empty or whitespace-only line falls back to the built-in message.
            if (String.IsNullOrWhiteSpace(insufficientItemsLine))
                DialogueNode.Respond(interaction, "You lack the required items.");
            else
                DialogueNode.Respond(interaction, insufficientItemsLine);
        }
    }
}
