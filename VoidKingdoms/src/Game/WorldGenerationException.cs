/*
 * Application exception that carries only a message.
 */
using System;

namespace VoidKingdoms.Game
{
    public class WorldGenerationException : ApplicationException
    {
        public WorldGenerationException(string message) : base(message)
        {
        }
    }
}
