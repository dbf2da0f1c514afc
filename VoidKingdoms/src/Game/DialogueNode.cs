using MagnaliumEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Represents node connections, options, responses, and conditions in a dialogue.
    /// </summary>
    public class DialogueNode
    {
        public event DialogueProcessedEvent Processed;

        private readonly string         keyword;
        private string                  label;
        /// <summary>
        /// The locks guard only adding and removing conditions; the loops that read them and the
        /// child list take no lock.
        /// </summary>
        private readonly object         conditionsLock, handlersLock;
        private readonly List<IDialogueCondition>   conditions;
        private readonly List<DialogueNode>         childNodes;

        public IDialogueProvider        dialogueProviderOverride;
        private string                  interactionName;

        /// <summary>
        /// Creates a new node with the provided keyword and an optional label.
        /// </summary>
        public DialogueNode(string keyword, string label = null)
        {
            this.keyword = keyword;
            this.label = label;

            conditionsLock = new();
            handlersLock = new();

            conditions = new();
            childNodes = new();

            interactionName = "Talk";
        }

        /// <summary>
        /// The keyword used to identify this node. Additionally, when responding to the player, use this value to identify which option was chosen.
        /// </summary>
        public string Keyword => keyword;

        /// <summary>
        /// The text which appears as an option when communicating with the dialogue provider.
        /// </summary>
        public string Label { get => label; set => label = value; }

        /// <summary>
        /// The conditions which must be met to display this node as an option and to process responses.
        /// </summary>
        public IReadOnlyList<IDialogueCondition> Conditions => conditions;

        /// <summary>
        /// The child nodes to evaluate when this node is recieved as a response.
        /// </summary>
        public IReadOnlyList<DialogueNode> ChildNodes => childNodes;

        public IDialogueProvider DialogueProviderOverride { get => dialogueProviderOverride; set => dialogueProviderOverride = value; }

        public string InteractionName { get => interactionName; set => interactionName = value; }

        /// <summary>
        /// Starts the dialogue process.
        /// </summary>
        public void ProcessInteraction(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            // When an override is set it replaces the provider the caller passed in, for this node
            // and every node found below it.
            if (dialogueProviderOverride is not null) dialogueProvider = dialogueProviderOverride;

            string response = null;
            // The chosen keyword is read only if unread bytes remain; otherwise the response stays
            // null and this root node is used.
            if (interaction.Reader is not null && interaction.Reader.BaseStream.Position < interaction.Reader.BaseStream.Length) response = interaction.Reader.ReadString();

            // Only branches whose conditions are met are searched, so a locked node's children
            // can't be reached by sending their keyword directly.
            DialogueNode node = FindNode(response, n => n.ConditionsMet(dialogueProvider, interaction));

            // check for null node
            if (node is null)
            {
                // Reports an unknown keyword back to the player and does nothing else.
                Respond(interaction, "Invalid dialogue option: " + response);
                return;
            }

            // check node conditions
            foreach(IDialogueCondition condition in node.conditions)
                if (!condition.IsValid(dialogueProvider, interaction))
                {
                    condition.ProcessInvalid(dialogueProvider, interaction);
                    node.Processed?.Invoke(dialogueProvider, interaction);
                    return;
                }
            
            // if valid, process node
            node.OnProcessInteraction(dialogueProvider, interaction);
            node.Processed?.Invoke(dialogueProvider, interaction);
        }

        public DialogueNode FindNode(string keyword, Func<DialogueNode, bool> canSearchChildren = null)
        {
            // A null or blank keyword means this node itself.
            if (string.IsNullOrWhiteSpace(keyword)) return this;

            // BFS common for trees
            List<DialogueNode> visited = new();
            Queue<DialogueNode> queue = new();

            queue.Enqueue(this);
            while(queue.Count > 0)
            {
                DialogueNode current = queue.Dequeue();

                // Returns the nearest match first, so a duplicate keyword deeper in the tree is
                // never found. The visited and queued checks keep shared nodes or cycles from
                // being visited twice.
                if (current.keyword == keyword) return current;

                visited.Add(current);
                if (canSearchChildren is not null && !canSearchChildren(current)) continue;

                foreach (DialogueNode child in current.childNodes)
                {
                    if (visited.Contains(child)) continue;
                    if (queue.Contains(child)) continue;

                    queue.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Called when this node is evaluated as a response from the player and all conditions are met. By default, this instantiates a <see cref="DialogueGuiData"/> for displaying all valid child nodes, and opens the dialogue GUI.
        /// </summary>
        protected virtual void OnProcessInteraction(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
        {
            DialogueGuiData data = new()
            {
                DialogueProviderId = dialogueProvider.Id,
                InteractionName = InteractionName
            };

            foreach (DialogueNode child in childNodes)
                if (!string.IsNullOrWhiteSpace(child.Label) && child.ConditionsMet(dialogueProvider, interaction))
                    data.Options.Add(new()
                    {
                        Keyword = child.Keyword,
                        Label = child.Label,
                    });

            // With no options to show, the dialogue window is closed instead of opened empty.
            if (data.Options.Count == 0) CloseDialogueGui(interaction);
            else OpenDialogueGui(interaction, data);
        }

        /// <summary>
        /// Adds a <see cref="IDialogueCondition"/> to this node that must be met in order for the player to be able to respond with this option.
        /// </summary>
        public void AddCondition(IDialogueCondition condition)
        {
            lock(conditionsLock)
            {
                conditions.Add(condition);
            }
        }

        /// <summary>
        /// Removes a <see cref="IDialogueCondition"/> from this node.
        /// </summary>
        public bool RemoveCondition(IDialogueCondition condition)
        {
            lock (conditionsLock)
            {
                return conditions.Remove(condition);
            }
        }

        /// <summary>
        /// Checks if all conditions on this node are met.
        /// </summary>
        public bool ConditionsMet(IDialogueProvider dialogueProvider, UnitInteractAction interaction) => conditions.All(c => c.IsValid(dialogueProvider, interaction));

        /// <summary>
        /// Adds a DialogueNode to this Node. If the keyword matches a previous handler, it is overwritten.
        /// </summary>
        public void AddHandler(DialogueNode handlerNode)
        {
            // Removes any child with the same keyword first, so each keyword appears at most once
            // among the direct children.
            RemoveHandler(handlerNode.Keyword);
            childNodes.Add(handlerNode);
        }

        /// <summary>
        /// Removed a previously added handler by keyword. If multiple handlers have the same keyword, removes all handlers with that keyword.
        /// </summary>
        /// <returns>Whether any handlers were removed.</returns>
        public bool RemoveHandler(string keyword)
            => childNodes.RemoveAll(h => h.Keyword == keyword) > 0;

        // utilities

        /// <summary>
        /// Sends a message as the player.
        /// </summary>
        public static void Respond(UnitInteractAction interaction, string message)
        {
            // Does nothing when the interaction has no client.
            interaction.Client?.SendMessage(message, "dialogue-npc");
        }

        /// <summary>
        /// Sends a dialogue message as the desired provider.
        /// </summary>
        public static void Say(IDialogueProvider dialogueProvider, UnitInteractAction interaction, string line)
            => Respond(interaction, dialogueProvider.Name + ": " + line);

        /// <summary>
        /// Tells the player that the dialogue provider has nothing to say.
        /// </summary>
        public static void NothingToSay(IDialogueProvider dialogueProvider, UnitInteractAction interaction)
            => Respond(interaction, dialogueProvider.Name + " doesn't seem to have anything to say right now.");

        public void OpenDialogueGui(UnitInteractAction interaction, DialogueGuiData data)
        {
            interaction.Client?.OpenGui("DialogueGui", data.Serialize);
        }

        public void CloseDialogueGui(UnitInteractAction interaction)
        {
            interaction.Client?.CloseGui("DialogueGui");
        }
    }

}
