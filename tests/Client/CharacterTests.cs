using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.Client;

/// <summary>C2 create a character and C3 enter the world, through CreateCharacterMenuGui, PlayGui and the world images.</summary>
[Collection(ClientCollection.Name)]
public class CharacterTests
{
    [Fact]
    public void CreateCharacter_OffersServerOptions_PreviewFollowsChoices_ContinueEntersWorld()
    {
        using var session = new ClientSession();
        session.LogIn();
        var dropdowns = session.Q<VisualElement>("CreateCharacterMenuGui", "LayerOptionsContainer").Query<DropdownField>().ToList();
        Assert.Contains(dropdowns, d => d.choices.SequenceEqual(new[] { "MaleHair1", "MaleHair2" }));
        Assert.Contains(dropdowns, d => d.choices.Contains("Beard1"));
        var preview = session.Q<VisualElement>("CreateCharacterMenuGui", "AvatarPreviewImage");
        Texture2D Preview() => preview.style.backgroundImage.value.texture;
        Assert.True(ClientSession.TickUntil(() => Preview() != null));

        var male = Preview();
        session.Click("CreateCharacterMenuGui", "FemaleButton");
        dropdowns = session.Q<VisualElement>("CreateCharacterMenuGui", "LayerOptionsContainer").Query<DropdownField>().ToList();
        Assert.Contains(dropdowns, d => d.choices.SequenceEqual(new[] { "FemaleHair1", "FemaleHair2" }));
        Assert.DoesNotContain(dropdowns, d => d.choices.Contains("Beard1"));
        Assert.True(ClientSession.TickUntil(() => Preview() != male), "the preview did not follow the sex");

        var female = Preview();
        var hair = dropdowns.First(d => d.choices.Contains("FemaleHair1"));
        hair.index = 1 - hair.index;
        Assert.True(ClientSession.TickUntil(() => Preview() != female), "the preview did not follow the layer");

        session.Click("CreateCharacterMenuGui", "ContinueButton");
        Assert.True(ClientSession.TickUntil(() => session.IsOpen("PlayGui") && PlayGui.Instance.ActiveUnit != null));
        Assert.False(session.IsOpen("CreateCharacterMenuGui"));
    }

    [Fact]
    public void CreateCharacter_Cancel_LogsOut()
    {
        using var session = new ClientSession();
        session.LogIn();
        session.Click("CreateCharacterMenuGui", "CancelButton");
        EngineHost.Tick(1f / 30f);
        Assert.False(session.IsOpen("CreateCharacterMenuGui"));
        Assert.True(session.IsOpen("LoginGui"));
    }

    [Fact]
    public void CreateCharacter_ContinueFailing_ThenCancel_LogsOut()
    {
        using var session = new ClientSession();
        session.LogIn();
        session.Server.Dispose();
        int logs = EngineHost.Logs.Count;
        session.Click("CreateCharacterMenuGui", "ContinueButton");
        Assert.True(ClientSession.TickUntil(() => EngineHost.Logs.Skip(logs).Any(l => l.Type != LogType.Log)), "Continue did not fail");
        Assert.True(session.IsOpen("CreateCharacterMenuGui"));
        session.Click("CreateCharacterMenuGui", "CancelButton");
        EngineHost.Tick(1f / 30f);
        Assert.True(session.IsOpen("LoginGui"));
    }

    [Fact]
    public void EnterWorld_ShowsPlayerPanelAndWorldImages()
    {
        using var session = ClientSession.Enter();
        Assert.Equal("player", session.Q<Label>("PlayGui", "NameLabel").text);
        Assert.Equal("10 / 10 (100%)", session.Q<Label>("PlayGui", "HealthBarText").text);
        var portrait = session.Q<VisualElement>("PlayGui", "PortraitImage");
        Assert.True(ClientSession.TickUntil(() => portrait.style.backgroundImage.value.sprite != null), "no portrait");

        foreach (string name in new[] { "Unit player", "Unit Elder", "Unit rat", "Feature Portal", "Feature StarForge", "Item 3 apples", "Item 2 iron ores", "Item a leather armor" })
            Assert.NotNull(session.Image(name));
        Assert.Equal(256, session.Images().Count(g => g.GetComponent<GridTileImage>() != null));
        Assert.Equal(session.Image("Unit player").GetComponent<UnitImage>().Unit, PlayGui.Instance.ActiveUnit);

        var rat = session.Image("Unit rat");
        Assert.True(rat.GetComponentInChildren<TrailRenderer>().enabled, "the position marker's trail is off");
        var collider = rat.GetComponent<MeshCollider>();
        Assert.True(ClientSession.TickUntil(() => collider.sharedMesh != null), "no collision mesh");
        rat.GetComponent<UnitImage>().SetSprite(null);
        Assert.Null(collider.sharedMesh); // a cleared sprite loses its shape
    }

    [Fact]
    public void SpriteAndCopies_WithTheServerGone_AreNothing()
    {
        using var session = new ClientSession();
        session.LogIn();
        session.Server.Dispose();
        var loader = Object.FindFirstObjectByType<AssetLoader>(FindObjectsInactive.Include);
        var fetched = loader.FetchSpriteAsync("units/rat.png");
        Assert.True(ClientSession.TickUntil(() => fetched.IsCompleted));
        Assert.Null(fetched.GetAwaiter().GetResult());

        var model = loader.InstantiateModelAsync("Portal", loader.transform);
        var sprite = loader.InstantiateSpriteAsync("units/rat.png");
        Assert.True(ClientSession.TickUntil(() => model.IsCompleted && sprite.IsCompleted));
        Assert.Null(model.GetAwaiter().GetResult());
        Assert.Null(sprite.GetAwaiter().GetResult());
    }
}
