/*
 * Lets an object append its interaction options to a list supplied by the caller.
 */
using System.Collections.Generic;

namespace VoidKingdoms.Game
{
    public interface IInteractable
    {
        void GetInteractionOptions(List<UnitInteractionOption> options);
    }
}
