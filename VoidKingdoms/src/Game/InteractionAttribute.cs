using System;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Marks a method as an interaction option; without a name the method's own name is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class InteractionAttribute : Attribute
    {
        public InteractionAttribute(string name = null) => Name = name;

        public string Name { get; private set; }
    }
}
