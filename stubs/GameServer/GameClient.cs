// Stand-in for the game's server: one logged-in player connection.
using System;
using System.IO;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Server;
using VoidKingdoms;
using VoidKingdoms.Accounts;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Server;

namespace GameServer
{
    public class GameClient : ClientBase, IGameClient
    {
        public GameClient(IClientConnection connection, IServer server, IAccount account)
            : base(connection, server, ApplicationVersion.String)
        {
            Account = account;
        }

        public Observer Observer { get; } = new Observer();
        public Unit ControlUnit { get; set; }
        public IAccount Account { get; }

        /// <summary>
        /// The [Command] methods of the control unit's behaviours, for the unit commands this
        /// player sends.
        /// </summary>
        public CommandManager UnitCommands { get; private set; } = new CommandManager();

        public void SetControlUnit(Unit unit)
        {
            ControlUnit = unit;
            UnitCommands = new CommandManager();
            foreach (var behavior in unit.Components)
                UnitCommands.RegisterCommandHandler(behavior);

            SendCommand("SetControlUnit", (writer, ctx) =>
            {
                writer.Write(true);
                unit.Id.Serialize(writer);
            });
        }

        /// <summary>
        /// The client finds a screen or a menu by this name and hands it the data.
        /// </summary>
        public void OpenGui(string guiName, Action<BinaryWriter, SerializationContext> dataWriter)
            => SendCommand("OpenGui", (writer, ctx) =>
            {
                writer.Write(guiName);
                dataWriter?.Invoke(writer, ctx);
            });

        public void CloseGui(string guiName) => SendCommand("CloseGui", (writer, ctx) => writer.Write(guiName));
    }
}
