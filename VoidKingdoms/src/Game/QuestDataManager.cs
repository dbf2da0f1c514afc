using System.Collections.Concurrent;
using System.IO;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Allows for marking the current stages of the quests that a player character is on.
    /// </summary>
    public class QuestDataManager : ISerializable
    {
        /// <summary>
        /// Concurrent so stages can be read and set from several threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> questStages = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Gets the dictionary that contains the current stages of a player's quests.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<string, int> QuestStages => questStages;

        /// <summary>
        /// Gets the current stage of the specified quest.
        /// </summary>
        /// <param name="questId">The ID of the quest to get the stage of.</param>
        /// <returns>The stage, or <c>-1</c> if the quest can not be found.</returns>
        public int GetStage(string questId) => questStages.TryGetValue(questId, out int v) ? v : -1;

        /// <summary>
        /// Sets or updates the stage of the specified quest ID.
        /// </summary>
        /// <param name="questId">The ID of the quest in question.</param>
        /// <param name="stage">The quest stage to update to.</param>
        /// <returns>The stage that was set.</returns>
        public int SetStage(string questId, int stage) => questStages.AddOrUpdate(questId, stage, (key, value) => stage);

        /// <summary>
        /// Clears any data associated with the given ID of the quest.
        /// </summary>
        public int ClearStage(in string questId) => questStages.TryRemove(questId, out int stage) ? stage : -1;

        /// <summary>
        /// Format is a count followed by quest id string and int stage pairs.
        /// </summary>
        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(questStages.Count);
            foreach (var stage in questStages)
            {
                writer.Write(stage.Key);
                writer.Write(stage.Value);
            }
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                string questId = reader.ReadString();
                int stage = reader.ReadInt32();
                // Existing entries not in the stream are kept; only read ids are overwritten.
                SetStage(questId, stage);
            }
        }
    }
}
