/*
 * Client-side command wrappers: an incoming command keeps its name, payload reader and receiving
 * client, and an outgoing one is built from a name and an optional payload writer.
 */
using System;
using System.IO;

namespace MagnaliumEngine.Net.Client
{
    public class CommandToClient : IncomingCommand
    {
        public CommandToClient(IMyClient client, string name, BinaryReader reader) 
            : base(name, reader) => this.client = client;
        public IMyClient Client => client;

        private readonly IMyClient client;
    }

    public class CommandToServer : OutgoingCommand
    {
        public CommandToServer(string name, Action<BinaryWriter>? dataWriter = null)
            : base(name, dataWriter)
        {
        }
    }
}
