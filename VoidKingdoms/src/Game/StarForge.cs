/*
 * Tile feature that works as a crafting station through a dialogue tree. Activating it runs a
 * replacement tree if one was set through DialogueHandler, or otherwise a default tree built on
 * first use. The default root describes the forge and offers three choices: smelt two iron ore
 * into an ingot, forge two ingots into a sword, or nevermind. Each recipe takes its inputs first
 * and then looks up the output's data in the server's datablock collection. If the data is
 * missing, the recipe returns the inputs.
 */
using System.Linq;
using MagnaliumEngine;

namespace VoidKingdoms.Game
{
    public class StarForge : TileFeature, IDialogueProvider
    {
        public DialogueNode DialogueHandler
        {
            // Setting null brings back the default tree.
            get => dialogueHandlerOverride ?? DefaultDialogueHandler;
            set => dialogueHandlerOverride = value;
        }

        public DialogueNode DefaultDialogueHandler
        {
            get
            {
                // Built once per forge and cached; its handlers capture this instance, including
                // its Name.
                if (defaultDialogue == null)
                {
                    defaultDialogue = new DialogueNode("root", null) { InteractionName = "Activate" };
                    defaultDialogue.Processed += (dialogueProvider, interaction) =>
                    {
                        string response = "This facility is used to refine ores and metals.";
                        // Counts the child nodes whose conditions hold for this unit. A count of
                        // exactly one is taken to mean only the condition-free nevermind option is
                        // open. Example: one ore and no ingots fails both item checks.
                        if (defaultDialogue.ChildNodes.Count(c => c.ConditionsMet(dialogueProvider, interaction)) == 1)
                            response += "\n\nYou don't seem to possess the necessary materials required to operate it.";
                        
                        DialogueNode.Respond(interaction, response);
                    };
                    defaultDialogue.AddHandler(SmeltOre);
                    defaultDialogue.AddHandler(CraftSword);
                    defaultDialogue.AddHandler(new DialogueNode("nevermind", "Nevermind."));
                }

                return defaultDialogue;
            }
        }

        DialogueNode SmeltOre
        {
            get
            {
                if (smeltOre == null)
                {
                    smeltOre = new DialogueNode("smelt", "[Smelt ore]");
                    // Two IronOre are required for this option to be offered.
                    smeltOre.AddCondition(new ItemRequirement("IronOre", 2));
                    smeltOre.Processed += (dialogueProvider, interaction) =>
                    {
                        // With no client there is no server to fetch item data from, so the
                        // handler does nothing.
                        if (interaction.Client == null)
                            return;

                        // A null result ends the handler without a reply or any change to the
                        // inventory.
                        Item ironOre = interaction.Unit.Inventory.TakeItems("IronOre", 2);
                        if (ironOre == null)
                            return;

                        var ironIngotData = interaction.Client.Server.DatablockCollection.Fetch<ItemTypeData>("IronIngot");
                        if (ironIngotData == null)
                        {
                            Debug.LogWarning($"StarForge interaction could not find {nameof(ItemTypeData)}: IronIngot");
                            DialogueNode.Respond(interaction, $"The {Name} is currently misconfigured, please try again later.");
                            // Gives the taken ore back, so a missing datablock leaves the
                            // inventory as it was.
                            interaction.Unit.Inventory.AddItem(ironOre, true);
                            return;
                        }

                        var item = new Item(ironIngotData);
                        interaction.Unit.Inventory.AddItem(item, true);

                        DialogueNode.Respond(interaction, $"You smelt {ironOre.Name} into {item.Name}.");
                    };
                }

                return smeltOre;
            }
        }

        DialogueNode CraftSword
        {
            get
            {
                if (craftSword == null)
                {
                    craftSword = new DialogueNode("craft-sword", "[Craft sword]");
                    craftSword.AddCondition(new ItemRequirement("IronIngot", 2));
                    craftSword.Processed += (dialogueProvider, interaction) =>
                    {
                        if (interaction.Client == null)
                            return;

                        // Same order as smelting: the ingots are taken first and the sword data is
                        // checked afterwards; missing data gives the ingots back.
                        Item ironIngot = interaction.Unit.Inventory.TakeItems("IronIngot", 2);
                        if (ironIngot == null)
                            return;

                        ItemTypeData swordData = interaction.Client.Server.DatablockCollection.Fetch<ItemTypeData>("IronSword");
                        if (swordData == null)
                        {
                            Debug.LogWarning($"StarForge interaction could not find {nameof(ItemTypeData)}: IronSword");
                            DialogueNode.Respond(interaction, $"The {Name} is currently misconfigured; please try again later.");
                            interaction.Unit.Inventory.AddItem(ironIngot, true);
                            return;
                        }

                        // A sword needs two datablocks with the same name: the item type and its
                        // melee stats. Either one missing stops the craft and gives the ingots back.
                        MeleeWeaponTypeData meleeData = interaction.Client.Server.DatablockCollection.Fetch<MeleeWeaponTypeData>("IronSword");
                        if (meleeData == null)
                        {
                            Debug.LogWarning($"StarForge interaction could not find {nameof(MeleeWeaponTypeData)}: IronSword");
                            DialogueNode.Respond(interaction, $"The {Name} is currently misconfigured; please try again later.");
                            interaction.Unit.Inventory.AddItem(ironIngot, true);
                            return;
                        }

                        var item = new Item(swordData);
                        // The melee component gets its stats from the second IronSword datablock
                        // before the item is added to the inventory.
                        var meleeWeapon = item.AddComponent<MeleeWeaponItem>();
                        meleeWeapon.TypeData = meleeData;
                        interaction.Unit.Inventory.AddItem(item, true);

                        DialogueNode.Respond(interaction, $"You form the {ironIngot.Name} into {item.Name}.");
                    };
                }

                return craftSword;
            }
        }

        /// <summary>
        /// Stays null unless a caller sets DialogueHandler; the default tree and both recipe nodes
        /// are built lazily by their getters.
        /// </summary>
        DialogueNode dialogueHandlerOverride;
        DialogueNode defaultDialogue;
        DialogueNode smeltOre;
        DialogueNode craftSword;

        [Interaction(null)]
        public UnitInteractionResult Activate(UnitInteractAction interaction)
        {
            // Reports success no matter which reply the dialogue gave.
            DialogueHandler.ProcessInteraction(this, interaction);
            return UnitInteractionResult.Success(interaction.Unit);
        }
    }
}
