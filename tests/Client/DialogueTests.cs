/*
 * Checks dialogue with the Elder and with the StarForge as the player sees it. DialogueGui takes
 * the place of PlayGui and shows option buttons and a message list. The forge's smelt option turns
 * picked-up ore into an ingot. The three helpers read and click DialogueGui's elements by their
 * text, so the test works from what the screen shows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.Client;

/// <summary>C8 talking to the Elder and using the StarForge, through UnitImage/TileFeatureImage and DialogueGui.</summary>
[Collection(ClientCollection.Name)]
public class DialogueTests
{
    /// <summary>
    /// Returns the button texts of the options container, in the order the query finds them.
    /// </summary>
    private static string[] Options(ClientSession session) => session.Q<VisualElement>("DialogueGui", "OptionsContainer").Query<Button>().ToList().Select(b => b.text).ToArray();

    /// <summary>
    /// Joins all message labels with "|", so Contains can match any line and failure texts show the
    /// whole conversation.
    /// </summary>
    private static string Lines(ClientSession session) => string.Join("|", session.Q<VisualElement>("DialogueGui", "MessageList").Query<Label>().ToList().Select(l => l.text));

    /// <summary>
    /// First throws when no button has exactly this text, so a missing option fails the test here.
    /// </summary>
    private static void Say(ClientSession session, string option) =>
        session.Q<VisualElement>("DialogueGui", "OptionsContainer").Query<Button>().ToList().First(b => b.text == option).SendEvent(new ClickEvent());

    [Fact]
    public void TalkToElder_ThenSmeltOreAtTheStarForge()
    {
        using var session = ClientSession.Enter();
        session.Point("Unit Elder");
        EngineHost.PressButton("Select");
        Assert.True(ClientSession.TickUntil(() => session.IsOpen("DialogueGui"), 20), "no dialogue");
        Assert.False(session.IsOpen("PlayGui"));
        Assert.Equal(new[] { "Hello.", "Tell me about this place.", "Goodbye." }, Options(session));
        // Keeps the dialogue backdrop's render texture. Unity's bool conversion of an Object is
        // true while the object lives and false once it is destroyed, which both checks on this
        // value rely on.
        var backdrop = session.Q<VisualElement>("DialogueGui", "Background").style.backgroundImage.value.renderTexture;
        Assert.True(backdrop);

        Say(session, "Hello.");
        Assert.True(ClientSession.TickUntil(() => Lines(session).Contains("Welcome, traveller.")), Lines(session));
        Assert.Contains("player: Hello.", Lines(session));
        Say(session, "Goodbye.");
        Assert.True(ClientSession.TickUntil(() => !session.IsOpen("DialogueGui")), Lines(session));
        Assert.True(session.IsOpen("PlayGui"));
        // Once the dialogue is closed, the same texture must be destroyed, so its bool conversion
        // turns false.
        Assert.False(backdrop, "the closed dialogue kept its render texture");

        // The ore is taken first so that the forge's smelt option has something to turn into
        // IronIngot.
        session.Point("Item 2 iron ores");
        EngineHost.PressButton("Select");
        Assert.True(ClientSession.TickUntil(() => PlayGui.Instance.ActiveUnit.Inventory.GetItems().Any(), 20));
        session.Point("Feature StarForge");
        EngineHost.PressButton("Select");
        Assert.True(ClientSession.TickUntil(() => session.IsOpen("DialogueGui"), 20), "no forge dialogue");
        Assert.True(ClientSession.TickUntil(() => Lines(session).Contains("refine ores and metals")), Lines(session));
        Assert.Contains("[Smelt ore]", Options(session));
        Say(session, "[Smelt ore]");
        Assert.True(ClientSession.TickUntil(() => PlayGui.Instance.ActiveUnit.Inventory.GetItems().Any(i => i.TypeData.Name == "IronIngot"), 20), Lines(session));
    }
}
