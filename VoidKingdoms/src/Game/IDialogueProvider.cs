/*
 * Identifies a dialogue source by entity id and display name.
 */
using VoidKingdoms.Game;

namespace VoidKingdoms.Game
{
    public interface IDialogueProvider
    {
        EntityId Id { get; }
        string Name { get; }
    }
}
