/*
 * Supplies a description string through a single method.
 */
namespace VoidKingdoms.Game
{
    public interface ICustomExamineMessage
    {
        string GetDescription();
    }
}
