using System;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// A tile feature where units enter a world; a world's spawn point is one. Activated without
    /// data it offers the keyword lists to choose a world from; activated with a world identifier
    /// it asks for the unit to travel there.
    /// </summary>
    public class Portal : TileFeature
    {
        /// <summary>
        /// Raised for valid keywords; whoever hosts the worlds moves the unit.
        /// </summary>
        public event Action<UnitInteractAction, WorldKeywords> TravelRequested;

        [Interaction]
        public UnitInteractionResult Activate(UnitInteractAction interaction)
        {
            var keywordLists = new KeywordLists();
            var reader = interaction.Reader;

            if (reader == null || reader.BaseStream.Position == reader.BaseStream.Length)
            {
                // The keywords menu reads the portal id, then each list as a count and its words.
                interaction.Client?.OpenGui("WorldKeywordsMenu", (writer, ctx) =>
                {
                    Id.Serialize(writer);
                    foreach (var list in new[] { keywordLists.ListA, keywordLists.ListB, keywordLists.ListC })
                    {
                        writer.Write(list.Count);
                        foreach (var keyword in list)
                            writer.Write(keyword);
                    }
                });
                return UnitInteractionResult.Success(interaction.Unit);
            }

            if (IWorldIdentifier.Deserialize(reader) is not WorldKeywords keywords || !keywordLists.CheckKeywordsValid(keywords))
                return UnitInteractionResult.Fail(interaction.Unit, "The " + Name + " does not answer to those words.");

            TravelRequested?.Invoke(interaction, keywords);
            return UnitInteractionResult.Success(interaction.Unit, "You travel to " + keywords.Name + ".");
        }
    }
}
