/*
 * Exposes a single read-only Sex value for implementing types.
 */
namespace VoidKingdoms.Game
{
    public interface IExpressSex
    {
        Sex Sex { get; }
    }
}
