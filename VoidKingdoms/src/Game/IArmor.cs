/*
 * Exposes an armor's entity id, base armor value and avatar option name.
 */
namespace VoidKingdoms.Game
{
    public interface IArmor
    {
        EntityId Id { get; }
        int BaseArmor { get; }
        string AvatarOptionName { get; }
    }
}
