/*
 * Exposes a character's avatar, name, sex, player or NPC status, unit and world.
 */
using VoidKingdoms.Accounts;

namespace VoidKingdoms.Game
{
    public interface ICharacter
    {
        Avatar Avatar { get; }
        string Name { get; }
        Sex Sex { get; }
        bool IsPlayer { get; }
        bool IsNpc { get; }
        Unit Unit { get; }
        World World { get; }
    }
}
