/*
 * Client-side handler for commands from the server. It holds the current World and the id of the
 * unit it controls, and raises events when either changes or when messages and updates arrive. The
 * constructor stores default datablocks and registers this object as the handler for its [Command]
 * methods. SetWorld builds a new World from the grid dimensions it receives, swaps it in, raises
 * WorldChanged, and then moves the control unit from the old world into the new one. WorldUpdate
 * decodes against the current World, so a SetWorld must have been handled before any update
 * arrives.
 */
using System;
using System.IO;
using System.Linq;

using VoidKingdoms.Game;
using VoidKingdoms.Net.Commands;

using MagnaliumEngine;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Client;

namespace VoidKingdoms.Net.Client
{
    public class MyGameClient : MyClientBase
    {
        public event Action<EntityId?, EntityId?> ControlUnitChanged;
        public event Action<WorldChangedEventArgs> WorldChanged;
        public event Action<WorldUpdate> WorldUpdated;
        public event Action<Events.GameEvent> NetEventReceived;
        public event Action<string, string> MessageReceived;

        public World World => world;
        public EntityId? ControlUnitId => controlUnitId;

        private World world;
        private EntityId? controlUnitId;

        public MyGameClient(IServerConnection serverConnection) : base(serverConnection)
        {
            // Setup default datablocks for client
            InitializeDefaultDatablocks();

            // Registers the [Command] methods below with the engine's command dispatch, and
            // subscribes to execution results for logging.
            Commands.RegisterCommandHandler(this);
            CommandExecuted += OnCommandExecuted;
        }

        private void InitializeDefaultDatablocks()
        {
            // Undiscovered is the only tile type stored locally by default.
            Datablock[] tileTypes =
            {
                GridTileType.Undiscovered,
            };

            foreach (var datablock in tileTypes)
            {
                // Skips a datablock when one of the same type and name is already stored, so
                // building another client does not replace it.
                if (DatablockCollection.Fetch(datablock.GetType(), datablock.Name) is not null)
                    continue;

                DatablockCollection.Store(datablock);
            }
        }

        private void OnCommandExecuted(CommandExecutionResult result)
        {
            // Logs only format failures of commands sent to the client; other failure reasons pass
            // without a log here.
            if (result.FailReason == CommandFailReason.CommandFormatException && result.Command is CommandToClient)
                Debug.LogWarning($"{result.Message}\n{result.ToString()}");
        }

        public Unit GetControlUnit()
        {
            // Returns null before any SetWorld or SetControlUnit, or after the server clears the
            // control unit.
            if (world is null || !controlUnitId.HasValue) return null;

            return world.UnitManager.GetUnit(controlUnitId.Value);
        }

        #region Net Commands

        [Command]
        public void Ping()
        {
            // Answers a server Ping with a "Pong" command; the returned task is not awaited, so
            // the handler returns straight away.
            Connection.SendCommandAsync(new CommandToServer("Pong"));
        }

        [Command]
        public void Msg(BinaryReader reader)
        {
            string title = reader.ReadString();
            string message = reader.ReadString();

            MessageReceived?.Invoke(title, message);
        }

        [Command]
        public void SetControlUnit(BinaryReader reader)
        {
            // Kept so that ControlUnitChanged receives both the old id and the new one.
            var previousControlUnitId = controlUnitId;

            // Wire format: a bool flag, followed by an EntityId only when the flag is true; false
            // clears the control unit.
            if (reader.ReadBoolean())
                controlUnitId = EntityId.Deserialize(reader);
            else
                controlUnitId = null;

            ControlUnitChanged?.Invoke(previousControlUnitId, controlUnitId);
        }

        [Command]
        public void SetWorld(BinaryReader reader)
        {
            var msg = new SetWorld();
            msg.Deserialize(reader, ReceiveFromServerContext);

            // Without an identifier the current world is kept and only a warning is logged.
            if (msg.WorldIdentifier != null)
            {
                var grid = new Grid(msg.GridWidth, msg.GridLength, msg.GridTileSize);
                var newWorld = new World(msg.WorldIdentifier, grid);

                Debug.Log($"Client changing world from {world?.Name ?? "(null)"} to {newWorld.Name}", DebugMessageType.General, this);

                var oldWorld = world;
                world = newWorld;
                
                // The event fires before the control unit is moved, so handlers see the new world
                // without that unit yet.
                WorldChanged?.Invoke(new WorldChangedEventArgs(oldWorld, newWorld));

                if (oldWorld is not null && ControlUnitId.HasValue)
                {
                    var controlUnit = oldWorld.UnitManager.GetUnit(ControlUnitId.Value);
                    
                    // The unit is added to the new world only if removing it from the old one
                    // succeeded, so it never sits in both worlds.
                    if (controlUnit is not null && oldWorld.UnitManager.RemoveUnit(controlUnit))
                        newWorld.UnitManager.AddUnit(controlUnit);
                }
            }
            else
            {
                Debug.LogWarning("No world identifier provided with SetWorld command");
            }
        }

        [Command]
        public void WorldUpdate(BinaryReader reader)
        {
            // Client must be set before Deserialize, because WorldUpdate.Deserialize throws when
            // Client or Client.World is null.
            var msg = new WorldUpdate { Client = this };
            msg.Deserialize(reader, ReceiveFromServerContext);

            // Each net event is raised in wire order, and only then is the whole update raised,
            // after all objects have been applied to the world.
            foreach (var netEvent in msg.NetEvents)
                NetEventReceived?.Invoke(netEvent);

            WorldUpdated?.Invoke(msg);
        }

        #endregion
    }
}
