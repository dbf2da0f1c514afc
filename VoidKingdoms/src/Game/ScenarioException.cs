/*
 * Exception that carries only a message, thrown by a scenario when a datablock it needs cannot be
 * fetched.
 */
using System;

namespace VoidKingdoms.Game
{
    public class ScenarioException : ApplicationException
    {
        public ScenarioException(string message): base(message) { }
    }
}
