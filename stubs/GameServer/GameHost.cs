// Stand-in for the game's server: the engine's ServerBase with the game's worlds, characters and
// a handler for every command the client sends. Commands arrive on connection threads while the
// worlds tick on another, so both run under one lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Server;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Commands;

namespace GameServer
{
    public class GameHost : ServerBase, IScenarioHost
    {
        public readonly object Sync = new object();
        public WorldManager Worlds { get; } = new WorldManager();
        public CharacterManager Characters { get; }
        public AvatarRenderer AvatarRenderer { get; }

        private readonly StarterScenario scenario;
        private readonly Dictionary<string, IWorldIdentifier> savedWorlds = new Dictionary<string, IWorldIdentifier>();
        private readonly List<GameClient> sessions = new List<GameClient>();

        /// <summary>
        /// Whether the account is playing now; read under <see cref="Sync"/>.
        /// </summary>
        public bool IsPlaying(VoidKingdoms.Accounts.IAccount account) => sessions.Any(c => c.Account == account);

        public GameHost(DatablockCollection datablocks, DataFileManager files) : base(datablocks)
        {
            AvatarRenderer = new AvatarRenderer(new PngRenderer(), datablocks);
            Characters = new CharacterManager(files);
            Characters.SetSerializationContext(WriteToFileSerializationContext);

            scenario = new StarterScenario(datablocks);
            scenario.Activate(this);
            foreach (var world in Worlds.Worlds.Values)
                world.SpawnPortal.TravelRequested += OnTravelRequested;

            Characters.LoadAll((character, meta) => savedWorlds[character.Name] = meta.WorldIdentifier,
                (file, e) => Debug.LogError($"Could not load character {file}: {e.Message}"));

            CommandManager.RegisterCommandHandler(this);
            ClientConnected += client => { lock (Sync) BeginSession((GameClient)client); };
            ClientDisconnected += client => { lock (Sync) EndSession((GameClient)client); };
            CommandExecuted += result =>
            {
                if (!result.IsSuccess)
                    Debug.LogWarning(result.Message);
            };
        }

        /// <summary>
        /// Advances every world by the tick, then sends each player what it can see.
        /// </summary>
        public void Run(int tickMilliseconds, CancellationToken cancellationToken)
        {
            var tick = TimeSpan.FromMilliseconds(tickMilliseconds);
            var lastPing = DateTime.UtcNow;

            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(tick);
                lock (Sync)
                {
                    var worlds = Worlds.Worlds.Values.ToArray();
                    foreach (var world in worlds)
                    {
                        try
                        {
                            world.AdvanceTime(tick);
                            PlayAttackSounds(world);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Error in world {world.Name}: {e}");
                        }
                    }

                    var ping = DateTime.UtcNow - lastPing > TimeSpan.FromSeconds(5);
                    foreach (var client in sessions)
                    {
                        try
                        {
                            SendWorldUpdate(client);
                            if (ping)
                                client.SendCommand("Ping");
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning($"Could not update client #{client.InstanceId}: {e.Message}");
                        }
                    }
                    if (ping)
                        lastPing = DateTime.UtcNow;

                    foreach (var world in worlds)
                        world.ClearCurrentEvents();
                }
            }
        }

        private static void PlayAttackSounds(World world)
        {
            foreach (var attack in world.CurrentEvents.OfType<AttackResult>().ToArray())
            {
                var weaponData = (attack.Weapon as MeleeWeaponItem)?.TypeData ?? (attack.Weapon as MeleeWeaponBase)?.TypeData;
                var key = attack.IsHit ? "Hit" : attack.IsBlocked ? "Block" : "Miss";
                if (weaponData?.Sounds.GetRandomSoundFile(key) is SoundInfo sound && attack.Attacker.World == world)
                    attack.Attacker.PlaySound(sound.FileName);
            }
        }

        private void SendWorldUpdate(GameClient client)
        {
            var unit = client.ControlUnit;
            if (unit?.World is not World world)
                return;

            var update = new WorldUpdate();
            var observer = client.Observer;
            observer.UpdateGhosts(unit, out var ghostsChanged);

            // Datablocks first, then ghosts, then the events this player may see.
            if (observer.UpdateDatablocks(observer.GhostedObjects, out var datablocksAdded))
                update.NetEvents.Add(datablocksAdded);
            if (ghostsChanged != null)
                update.NetEvents.Add(ghostsChanged);
            update.NetEvents.AddRange(world.CurrentEvents.Where(e => e.IsVisible(client)));

            // Tiles come with the ghost changes; the objects that move and change come every tick.
            update.GhostedObjects.AddRange(observer.GhostedObjects.Where(o => o is not GridTile));

            client.SendCommand("WorldUpdate", update.Serialize);
        }

        private void BeginSession(GameClient client)
        {
            sessions.Add(client);
            var character = Characters.Fetch(client.Account.Username);

            if (character == null)
                OpenCreateCharacterMenu(client);
            else
            {
                savedWorlds.TryGetValue(character.Name, out var worldIdentifier);
                EnterWorld(client, character.Unit, GetWorld(worldIdentifier));
            }
        }

        private void EndSession(GameClient client)
        {
            sessions.Remove(client);
            var unit = client.ControlUnit;
            if (unit == null)
                return;

            var character = unit.GetComponent<PlayerCharacter>();
            if (character != null)
            {
                Characters.Save(character);
                savedWorlds[character.Name] = unit.World?.Identifier;
            }
            unit.World = null;
        }

        private World GetWorld(IWorldIdentifier identifier)
        {
            var world = Worlds.GetWorld(identifier);
            if (world == null && identifier is WorldKeywords)
            {
                world = scenario.BuildWorld(identifier);
                world.SpawnPortal.TravelRequested += OnTravelRequested;
                Worlds.AddWorld(world);
            }
            return world ?? Worlds.GetWorld(new SpecialWorldName(StarterScenario.NexusWorldName));
        }

        private void EnterWorld(GameClient client, Unit unit, World world)
        {
            unit.Actions.ClearActions();
            unit.SetPosition(world.SpawnPortal);

            client.Observer.Clear();
            client.Observer.GhostAlways(unit);
            SetWorld.Send(client, world);
            client.SetControlUnit(unit);
        }

        private void OnTravelRequested(UnitInteractAction interaction, WorldKeywords keywords)
        {
            if (interaction.Client is GameClient client && client.ControlUnit == interaction.Unit)
                EnterWorld(client, interaction.Unit, GetWorld(keywords));
        }

        private void OpenCreateCharacterMenu(GameClient client)
        {
            var options = AvatarRenderer.GetAvatarOptions(o => Avatar.PlayerChosenLayers.Any(l => l.LayerId == o.LayerId));
            client.OpenGui("CreateCharacterMenuGui", (writer, ctx) =>
            {
                writer.Write(options.Length);
                foreach (var option in options)
                    option.Serialize(writer, ctx);
            });
        }

        private static GameClient Sender(CommandToServer command) => (GameClient)command.Client;

        #region Commands

        [Command]
        private void Pong(CommandToServer command)
        {
        }

        [Command]
        private void RequestCreateCharacter(CommandToServer command)
        {
            lock (Sync)
            {
                var client = Sender(command);
                if (client.ControlUnit != null || Characters.Exists(client.Account.Username))
                    return;

                var sex = (Sex)command.Reader.ReadByte();
                var avatar = new Avatar();
                avatar.Deserialize(command.Reader, client.ReceiveFromClientContext);

                var reasons = new List<string>();
                if (!AvatarValidation.IsValid(AvatarRenderer, sex, avatar, reasons))
                {
                    client.SendMessage("Your character could not be created: " + string.Join(" ", reasons), "error");
                    OpenCreateCharacterMenu(client);
                    return;
                }

                var unit = new Unit(DatablockCollection.Fetch<UnitTypeData>("Human"));
                unit.Movement.MoveSpeed = 1.5f;
                var character = unit.AddComponent<PlayerCharacter>();
                character.Name = client.Account.Username;
                character.Sex = sex;
                character.Avatar = avatar;

                EnterWorld(client, unit, GetWorld(null));
                Characters.Save(character);
            }
        }

        [Command]
        private void Respawn(CommandToServer command)
        {
            lock (Sync)
            {
                var unit = Sender(command).ControlUnit;
                if (unit?.World == null || unit.IsAlive)
                    return;

                unit.Actions.ClearActions();
                unit.Health.HitPoints = unit.Health.MaxHitPoints;
                unit.SetPosition(unit.World.SpawnPortal);
            }
        }

        [Command]
        private void Attack(CommandToServer command)
        {
            lock (Sync)
            {
                var unit = Sender(command).ControlUnit;
                var target = unit?.World?.UnitManager.GetUnit(EntityId.Deserialize(command.Reader));
                if (target != null && target != unit && unit.IsAlive)
                    UnitAttackAction.Set(unit, target);
            }
        }

        /// <summary>
        /// Walks the control unit to the tile with the id read.
        /// </summary>
        [Command]
        private void Move(CommandToServer command)
        {
            lock (Sync)
            {
                var unit = Sender(command).ControlUnit;
                var tile = unit?.World?.Grid.GetTile(EntityId.Deserialize(command.Reader));
                if (tile != null && unit.IsAlive)
                    UnitMoveAction.Set(unit, tile.Position);
            }
        }

        /// <summary>
        /// Reads the target id and the interaction name; the reader is left at the interaction's
        /// own data. The target is searched in the unit's inventory, then in its world.
        /// </summary>
        [Command]
        private void Interact(CommandToServer command)
        {
            lock (Sync)
            {
                var client = Sender(command);
                var unit = client.ControlUnit;
                var targetId = EntityId.Deserialize(command.Reader);
                var interactionName = command.Reader.ReadString();
                if (unit?.World == null || !unit.IsAlive)
                    return;

                IWorldObject target = unit.Inventory.GetItem(targetId);
                if (target == null && EntityId.GetEntityIdType(targetId) != null)
                    target = unit.World.GetWorldObject(targetId);
                if (target == null)
                {
                    client.SendMessage("That is no longer there.", "interact-fail");
                    return;
                }

                var action = UnitInteractAction.Set(client, unit, command, target, interactionName);
                action.InteractionCompleted += result =>
                {
                    if (!string.IsNullOrWhiteSpace(result.ResultDescription))
                        client.SendMessage(result.ResultDescription, result.IsSuccess ? "interact-success" : "interact-fail");
                };
            }
        }

        /// <summary>
        /// Reads a command name and runs it on the control unit's behaviours with the rest of the
        /// data.
        /// </summary>
        [Command]
        private void UnitCommand(CommandToServer command)
        {
            lock (Sync)
            {
                var client = Sender(command);
                var name = command.Reader.ReadString();
                if (client.ControlUnit == null)
                    return;

                var result = client.UnitCommands.ExecuteCommand(new CommandToServer(client, this, name, command.Reader));
                if (!result.IsSuccess)
                    Debug.LogWarning(result.Message);
            }
        }

        #endregion
    }
}
