using System;
using System.IO;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net.Server;
using VoidKingdoms.Accounts;
using VoidKingdoms.Game;

namespace VoidKingdoms.Net.Server
{
    /// <summary>
    /// A logged-in player on the game server: what it sees, the unit it controls and its account.
    /// </summary>
    public interface IGameClient : IClient
    {
        Observer Observer { get; }
        Unit ControlUnit { get; }
        IAccount Account { get; }

        /// <summary>
        /// Opens the named screen on the client with the data the writer gives it.
        /// </summary>
        void OpenGui(string guiName, Action<BinaryWriter, SerializationContext> dataWriter);
        void CloseGui(string guiName);
    }
}
