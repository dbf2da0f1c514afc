/*
 * Unit tests for engine-wide services: the debug log history, noise-map generation,
 * reflection-based member accessors and the command router. Each test builds its subject fresh and
 * drives it only through public calls. The debug test subscribes to the process-wide log, so it
 * runs in a collection with parallelization turned off. The noise tests flatten the 2D map into an
 * array so that seeds and settings can be compared element by element. The command tests build
 * in-memory commands whose payload is written by a BinaryWriter and rewound before it is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using Xunit;
using ToClient = MagnaliumEngine.Net.Client.CommandToClient;

namespace Tests.Engine;

// Debug.MessageLogged is process-wide: anything logging in parallel would land in the history.
[CollectionDefinition(Name, DisableParallelization = true)]
public class GlobalStateCollection { public const string Name = "Engine global state"; }

[Collection(GlobalStateCollection.Name)]
public class DebugTests
{
    [Fact]
    public void History_CollectsLogsInOrder_PrunesOldest_AndStopsWhenDeactivated()
    {
        // Activated is set in the initializer, so the finally block must switch it off even when
        // an assertion throws; otherwise the history would keep collecting logs from later tests.
        var history = new DebugHistory { Activated = true };
        string Texts() => string.Concat(history.Messages.Select(m => m.Text));
        try
        {
            Debug.Log("a");
            Debug.LogWarning("b");
            Debug.LogError("c");
            Assert.Equal("abc", Texts());
            // Each log level sets exactly one of the three flags, and the tuples are compared in
            // logging order.
            Assert.Equal(new[] { (true, false, false), (false, true, false), (false, false, true) },
                history.Messages.Select(m => (m.IsGeneral, m.IsWarning, m.IsError))); // IsGeneral is exact
            history.MaxHistoryCount = 2; // lowering the limit prunes at once
            Assert.Equal("bc", Texts());
            // LogGame counts toward the limit as well: with room for two, adding d drops b and
            // leaves c and d.
            Debug.LogGame("d");
            Assert.Equal("cd", Texts());
            history.Activated = false;
            // Once the history is deactivated, new messages are ignored, but the messages it
            // already kept stay.
            Debug.Log("e");
            Assert.Equal("cd", Texts());
        }
        finally { history.Activated = false; }
    }
}

public class NoiseTests
{
    /// <summary>
    /// Cast walks the 2D array in row-major order, giving 32 × 24 = 768 values to compare.
    /// </summary>
    static float[] Map(int seed, NoiseGenerationArgs args) => Noise.GenerateNoiseMap(32, 24, seed, args).Cast<float>().ToArray();

    [Fact]
    public void NoiseMap_IsNormalized_AndDeterminedBySeed()
    {
        var map = Map(7, new());
        Assert.All(map, v => Assert.InRange(v, 0f, 1f));
        // Normalization stretches each map so that its lowest sample is exactly 0 and its highest
        // is exactly 1.
        Assert.Equal((0f, 1f), (map.Min(), map.Max()));
        Assert.Equal(map, Map(7, new()));
        Assert.NotEqual(map, Map(8, new()));
        // This is one row, 800 cells wide, with a single iteration; 8 or more equal adjacent pairs
        // out of 799 fails the check.
        var wide = Noise.GenerateNoiseMap(800, 1, 7, new() { Iterations = 1 });
        Assert.True(Enumerable.Range(1, 799).Count(x => wide[x, 0] == wide[x - 1, 0]) < 8, "neighbouring cells share samples");
    }

    [Fact]
    public void Power_ReshapesNormalizedValues_AndAFlatMapStaysZero()
    {
        var squared = Map(3, new() { Power = 2 });
        // Power is applied after normalization, so each value v becomes v², compared to five
        // decimal places.
        Assert.All(Map(3, new()).Zip(squared), p => Assert.Equal(p.First * p.First, p.Second, 5));
        // With no iterations every cell is equal, so the expected result is a map of zeros.
        Assert.All(Map(3, new() { Iterations = 0 }), v => Assert.Equal(0f, v)); // no NaN from 0/0
    }
}

public enum EngineTestMood { Calm, Angry }

/// <summary>
/// This is the target type for the accessor tests; it mixes fields, properties, validation
/// attributes and a get-only property so that each accessor path is covered.
/// </summary>
public class EngineTestSettings
{
    [Display(Name = "Player count", Description = "How many"), Range(1, 10)]
    public int Count { get; set; }
    [DisplayFormat(DataFormatString = "{0} s")]
    public float Speed;
    public bool Enabled;
    public TimeSpan Delay;
    public EngineTestMood Mood;
    [MinLength(2), MaxLength(8)]
    public string Title = "";
    public int Fixed => 5;
}

public class MemberAccessorTests
{
    static MemberAccessor Get(string name) => MemberAccessor.GetMemberAccessor(typeof(EngineTestSettings), name)!;

    [Fact]
    public void Accessors_GetSetParseAndFormatMembers_WithTheirAttributes()
    {
        // The seven members are Count, Speed, Enabled, Delay, Mood, Title and Fixed.
        Assert.Equal(7, MemberAccessor.GetMemberAccessors(typeof(EngineTestSettings)).Length); // fields and properties
        var settings = new EngineTestSettings();
        var count = Get("Count");
        count.SetValue(settings, count.ParseValue("7"));
        Assert.Equal(7, count.GetValue(settings));
        // The attribute Range(1, 10) is exposed as the float bounds 1 and 10.
        Assert.Equal(("Player count", "How many", 1f, 10f), (count.DisplayName, count.Description, count.MinValue!.Value, count.MaxValue!.Value));

        var speed = Get("Speed");
        // Both the parse input and the expected text use the current culture, so the check holds
        // whatever the decimal separator is.
        speed.SetValue(settings, speed.ParseValue(2.5f.ToString()));
        Assert.Equal(($"{2.5f} s", "Speed"), (speed.FormatValue(settings.Speed), speed.DisplayName));

        // Booleans parse from "1" and "0".
        Assert.Equal(new object[] { true, false }, new[] { "1", "0" }.Select(Get("Enabled").ParseValue));
        Assert.Equal(TimeSpan.FromSeconds(90), Get("Delay").ParseValue("00:01:30"));
        Assert.Equal(EngineTestMood.Angry, Get("Mood").ParseValue("Angry"));
        Assert.Equal((2, 8), (Get("Title").MinLength!.Value, Get("Title").MaxLength!.Value));
        Assert.Equal(5, Get("Fixed").GetValue(settings));
        // The ?? chain is null only when both SetValue and ParseValue are null, which the test
        // expects for a get-only member.
        Assert.Null(Get("Fixed").SetValue ?? (object?)Get("Fixed").ParseValue); // read-only
    }
}

public class CommandTests
{
    /// <summary>
    /// Three routes here take parameters the router can supply: none, the payload reader, or the
    /// whole command. Broken's int parameter cannot be filled.
    /// </summary>
    class Handler
    {
        public readonly List<string> Calls = new();
        [Command] void Ping() => Calls.Add("ping"); // private methods count
        [Command("say")] public void Speak(BinaryReader r) => Calls.Add("say:" + r.ReadString());
        [Command] public void Whole(IncomingCommand c) => Calls.Add("whole:" + c.Name);
        [Command] public void Broken(int value) { }
    }

    /// <summary>
    /// This second handler claims the name "say", to check which registration wins.
    /// </summary>
    class Shadow
    {
        public int Calls;
        [Command("say")] public void Say() => Calls++;
    }

    /// <summary>
    /// The reader shares the writer's stream, which is left at its end after writing, so the
    /// position is reset to zero before the reader is built.
    /// </summary>
    static ToClient Cmd(string name, string? payload = null)
    {
        var writer = new BinaryWriter(new MemoryStream());
        if (payload is not null) writer.Write(payload);
        writer.BaseStream.Position = 0;
        return new ToClient(null!, name, new BinaryReader(writer.BaseStream));
    }

    [Fact]
    public void Commands_RouteByMethodOrAttributeName_PassingPayloadOrCommand()
    {
        var manager = new CommandManager();
        var handler = new Handler();
        manager.RegisterCommandHandler(handler);
        // The result's Route exposes the object whose method ran.
        Assert.Same(handler, manager.ExecuteCommand(Cmd("Ping")).Route!.Host);
        Assert.True(manager.ExecuteCommand(Cmd("say", "hello")).IsSuccess);
        Assert.True(manager.ExecuteCommand(Cmd("Whole")).IsSuccess);
        // Whole receives the command itself, so it records the command's name.
        Assert.Equal(new[] { "ping", "say:hello", "whole:Whole" }, handler.Calls);
    }

    [Theory]
    [InlineData("Speak", CommandFailReason.UnknownCommand)] // renamed by its attribute
    [InlineData("Broken", CommandFailReason.InvalidParameters)]
    public void UnroutableCommands_FailWithAReason(string name, CommandFailReason reason)
    {
        var manager = new CommandManager();
        manager.RegisterCommandHandler(new Handler());
        var result = manager.ExecuteCommand(Cmd(name));
        Assert.Equal((false, reason), (result.IsSuccess, result.FailReason));
    }

    [Fact]
    public void LaterHandlerShadowsAName_UntilItIsUnregistered()
    {
        var manager = new CommandManager();
        var (handler, shadow) = (new Handler(), new Shadow());
        manager.RegisterCommandHandler(handler);
        // Registering Shadow after Handler makes Shadow the target for "say".
        manager.RegisterCommandHandler(shadow);
        manager.ExecuteCommand(Cmd("say", "one"));
        manager.UnregisterCommandHandler(shadow);
        manager.ExecuteCommand(Cmd("say", "two"));
        // Only the first "say" reached Shadow; after it was unregistered, "say" fell back to
        // Handler's Speak, which received "two".
        Assert.Equal(1, shadow.Calls);
        Assert.Equal(new[] { "say:two" }, handler.Calls);
    }
}
