/*
 * Checks travel through the Portal. The player steps off the portal and selects it to open
 * WorldKeywordsMenu. The test picks the second option in each of selectors A, B and C, then
 * activates. The new world's name must be the three picks joined by single spaces.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.Client;

/// <summary>C14 travel by three keywords: the Portal's image, WorldKeywordsMenu, and the world the server sends.</summary>
[Collection(ClientCollection.Name)]
public class TravelTests
{
    [Fact]
    public void Portal_OpensKeywordsMenu_ThreeKeywordsTravelToAnotherWorld()
    {
        using var session = ClientSession.Enter();
        session.WalkTo(8, 11); // off the portal, so the player's image does not hide it
        session.Point("Feature Portal");
        EngineHost.PressButton("Select");
        Assert.True(ClientSession.TickUntil(() => session.IsOpen("WorldKeywordsMenu"), 20), "no keywords menu");

        var picked = new List<string>();
        // Iterates the characters of "ABC" to reach KeywordSelectorA, KeywordSelectorB and
        // KeywordSelectorC.
        foreach (char list in "ABC")
        {
            var selector = session.Q<KeywordSelector>("WorldKeywordsMenu", "KeywordSelector" + list);
            var selected = selector.Q<KeywordListOption>("SelectedKeywordOption");
            var options = selector.Q<VisualElement>("KeywordOptions");
            Assert.Equal("Select One...", selected.text);
            selected.SendEvent(new ClickEvent());
            Assert.Equal(Visibility.Visible, options.style.visibility.value);
            // Takes the second option in the list.
            var option = options.Query<KeywordListOption>().ToList()[1];
            option.SendEvent(new ClickEvent());
            Assert.Equal(option.Keyword, selected.text);
            picked.Add(option.Keyword);
        }
        // Keeps the current world so the test can tell when the server has sent a different one.
        var nexus = VKClient.Client.World;
        session.Click("WorldKeywordsMenu", "ActivateButton");
        Assert.False(session.IsOpen("WorldKeywordsMenu"));

        string name = string.Join(" ", picked);
        // Waits for both a new world object and the player's image in it.
        Assert.True(ClientSession.TickUntil(() => VKClient.Client.World != nexus && session.Image("Unit player") != null, 20), string.Join("|", session.Messages()));
        Assert.Equal(name, VKClient.Client.World.Name);
        Assert.True(session.WaitForMessage("You travel to " + name), string.Join("|", session.Messages()));
    }
}
