/*
 * Lists the possible outcomes of an attack, stored in one byte.
 */
namespace VoidKingdoms.Game
{
    public enum AttackResultType : byte
    {
        CannotAttack,
        Hit,
        Missed,
        OutOfRange,
        Blocked,
        Killed
    }
}
