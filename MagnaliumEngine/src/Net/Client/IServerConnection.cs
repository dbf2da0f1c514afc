using System;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Client
{
    /// <summary>
    /// The client's transport to the server: raises each command received and sends commands.
    /// </summary>
    public interface IServerConnection
    {
        event Action<CommandToClient> CommandReceived;
        Task SendCommandAsync(CommandToServer command);
    }
}
