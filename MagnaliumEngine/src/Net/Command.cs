/*
 * Reflection-based command dispatch. Handler objects register with a CommandManager, which scans
 * their instance methods for CommandAttribute and maps each command name to a CommandRoute of
 * object and method. ExecuteCommand looks up an incoming command by name and invokes the method
 * with no argument, the payload reader or the command itself, then reports the outcome in a
 * CommandExecutionResult. OutgoingCommand serializes its payload once at construction, and
 * ToByteArray puts the name in front of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MagnaliumEngine.Net
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        /// <summary>
        /// A null name makes the manager use the method's own name as the command name.
        /// </summary>
        public CommandAttribute(string? name = null) => Name = name;

        public string? Name { get; private set; }
    }

    public class CommandExecutionResult
    {
        public IncomingCommand Command { get; private set; }
        /// <summary>
        /// Stays null when no route matched the command name.
        /// </summary>
        public CommandRoute? Route { get; set; }
        public bool IsSuccess { get; set; }
        public CommandFailReason FailReason { get; set; }
        public string? Message { get; set; }

        public CommandExecutionResult(IncomingCommand command)
        {
            Command = command;
        }

        /// <summary>
        /// Marks the result as failed for a name with no route; the message quotes the command
        /// name.
        /// </summary>
        public CommandExecutionResult UnknownCommand()
        {
            IsSuccess = false;
            FailReason = CommandFailReason.UnknownCommand;
            Message = $"Unknown command: '{Command.Name}'";
            return this;
        }

        public CommandExecutionResult InvalidParameters()
        {
            IsSuccess = false;
            FailReason = CommandFailReason.InvalidParameters;
            Message = $"Command handler method has invalid parameters: '{Route?.Method.DeclaringType.Name}.{Route?.Method.Name}'";
            return this;
        }

        /// <summary>
        /// FailReason is not touched here, so it keeps its default value.
        /// </summary>
        public CommandExecutionResult Success()
        {
            IsSuccess = true;
            return this;
        }

        public override string ToString()
        {
            // Example: a route to Spawn(BinaryReader) on a host of type Game gives
            // "Game.Spawn(BinaryReader)"; with no route it falls back to "null.<command name>()".
            var routeResult =
                $"{Route?.Host.GetType().Name ?? "null"}.{Route?.Method.Name ?? Command.Name}({string.Join(", ", Route?.Method.GetParameters().Select(p => p.ParameterType.Name) ?? Array.Empty<string>())})";

            return $"{Command.GetType().Name} => {routeResult} => {FailReason}";
        }
    }

    public sealed class CommandManager
    {
        /// <summary>
        /// One route per name; a later registration under the same name replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, CommandRoute> commandMap = new();
        /// <summary>
        /// Kept in registration order, and UpdateCommandMap replays them in that order, so the last
        /// registered handler wins a name clash.
        /// </summary>
        private readonly List<object> commandHandlers = new();

        public void RegisterCommandHandler(object handler)
        {
            // Removing first keeps one entry per handler and moves a re-registered handler to the
            // end of the list.
            if (commandHandlers.Contains(handler)) commandHandlers.Remove(handler);
            commandHandlers.Add(handler);
            AddHandlerToCommandMap(handler);
        }

        public void UnregisterCommandHandler(object handler)
        {
            if (commandHandlers.Remove(handler))
            {
                // The map is rebuilt from the remaining handlers rather than pruned, so a route
                // that the removed handler had overwritten comes back from the earlier handler.
                UpdateCommandMap();
            }
        }
        
        public CommandExecutionResult ExecuteCommand(IncomingCommand command)
        {
            var result = new CommandExecutionResult(command);

            // Names are matched exactly, by the dictionary's default string comparison.
            if (!commandMap.ContainsKey(command.Name))
                return result.UnknownCommand();

            result.Route = commandMap[command.Name];
            var host = result.Route.Host;
            var method = result.Route.Method;
            var parameters = method.GetParameters();

            // The parameter check goes in order: no parameters, then a single BinaryReader
            // parameter (it gets only the payload), then a single parameter that accepts the
            // command object.
            if (parameters.Length == 0)
                method.Invoke(host, Array.Empty<object>());
            else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(BinaryReader))
                method.Invoke(host, new object[] { command.Reader });
            else if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(command.GetType()))
                method.Invoke(host, new object[] { command });
            else
                return result.InvalidParameters();

            // Success only means the method was invoked without throwing; an exception from the
            // handler leaves this method wrapped in a TargetInvocationException by
            // MethodInfo.Invoke.
            return result.Success();
        }

        private void AddHandlerToCommandMap(object handler)
        {
            var type = handler.GetType();
            // Public and non-public instance methods are scanned; static methods are not.
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            
            foreach (var method in methods)
            {
                var attr = method.GetCustomAttribute<CommandAttribute>();
                if (attr == null) continue;

                var name = attr.Name ?? method.Name;

                Debug.LogVerbose($"Registering command: {name} ({handler.GetType().Name})");
                // Indexer assignment overwrites any route already under this name, including one
                // from another handler.
                commandMap[name] = new CommandRoute(handler, method);
            }
        }

        private void UpdateCommandMap()
        {
            commandMap.Clear();
            foreach (var handler in commandHandlers)
            {
                AddHandlerToCommandMap(handler);
            }
        }
    }

    public sealed class CommandRoute
    {
        public readonly object Host;
        public readonly MethodInfo Method;
        
        public CommandRoute(object host, MethodInfo method)
        {
            Host = host;
            Method = method;
        }
    }

    /// <summary>
    /// Handlers that take a BinaryReader parameter are given this same Reader object.
    /// </summary>
    public abstract class IncomingCommand
    {
        public string Name { get; private set; }
        public BinaryReader Reader { get; private set; }

        public IncomingCommand(string name, BinaryReader reader)
        {
            Name = name;
            Reader = reader;
        }
    }

    public abstract class OutgoingCommand
    {
        public string Name { get; private set; }
        public byte[]? Data { get; private set; }

        public OutgoingCommand(string name, Action<BinaryWriter>? dataWriteAction = null)
        {
            Name = name;
            // Without a writer action Data stays null, and ToByteArray then writes the name alone.
            if (dataWriteAction is not null)
            {
                using var ms = new MemoryStream();
                using var writer = new BinaryWriter(ms);

                dataWriteAction?.Invoke(writer);
                Data = ms.ToArray();
            }
        }

        public byte[] ToByteArray()
        {
            using var ms = new MemoryStream();
            using var writer = new BinaryWriter(ms);

            // BinaryWriter.Write(string) writes a 7-bit encoded length and then UTF-8 bytes, which
            // BinaryReader.ReadString reads back; for example "Msg" becomes 4 bytes, the length 3
            // followed by the three letters.
            writer.Write(Name);
            // The payload is appended with no length prefix, so the receiver treats every byte
            // after the name as payload; a null or empty Data adds nothing.
            if (Data?.Length > 0)
                writer.Write(Data);

            return ms.ToArray();
        }
    }
}
