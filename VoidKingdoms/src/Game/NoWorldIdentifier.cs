/*
 * Identifier for having no world: one shared instance named "Void" that serializes as the NONE
 * type byte alone.
 */
using System;
using System.IO;

namespace VoidKingdoms.Game
{
    public sealed class NoWorldIdentifier : IWorldIdentifier
    {
        static readonly NoWorldIdentifier instance = new NoWorldIdentifier();

        public static NoWorldIdentifier Instance => instance;

        public string Name => "Void";

        public void Serialize(BinaryWriter writer) => writer.Write(IWorldIdentifier.NONE);
    }
}
