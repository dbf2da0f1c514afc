/*
 * Checks the inventory window end to end: picking up apples, opening InventoryMenuGui, reading
 * each ItemElement's quantity and icon, and using the right-click menu to examine, split, eat and
 * drop. Elements queries the window again on every call, so each later check sees the items as
 * they stand after the server's answer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.Client;

/// <summary>C10 the inventory window: InventoryMenuGui, its ItemElements and their menu.</summary>
[Collection(ClientCollection.Name)]
public class InventoryTests
{
    [Fact]
    public void Inventory_ShowsItems_AndTheirMenuExaminesSplitsEatsAndDrops()
    {
        using var session = ClientSession.Enter();
        session.Point("Item 3 apples");
        EngineHost.PressButton("Select");
        var inventory = PlayGui.Instance.ActiveUnit.Inventory;
        Assert.True(ClientSession.TickUntil(() => inventory.GetItems().Any(), 20));

        session.Click("PlayGui", "InventoryButton");
        Assert.True(session.IsOpen("InventoryMenuGui"));
        ItemElement[] Elements() => session.Q<InventoryElement>("InventoryMenuGui").Query<ItemElement>().ToList().ToArray();
        // Joins the sorted quantity labels with commas: labels "" and "2" give ",2".
        string Quantities() => string.Join(",", Elements().Select(e => e.QuantityLabel.text).OrderBy(q => q));
        var apples = Assert.Single(Elements());
        Assert.Equal("3", apples.QuantityLabel.text);
        // Polled, because the icon sprite is allowed to appear after the element does.
        Assert.True(ClientSession.TickUntil(() => apples.ImageIcon.style.backgroundImage.value.sprite != null), "no icon");

        void Choose(ItemElement element, string option)
        {
            // Right mouse button (button 1) on the icon opens the item's context menu.
            element.ImageIcon.SendEvent(new MouseDownEvent { button = 1 });
            Assert.True(session.IsOpen("ContextMenu"));
            session.ContextOptions().Single(b => b.text == option).SendEvent(new ClickEvent());
        }
        // Opens the menu once just to check its options and their order.
        apples.ImageIcon.SendEvent(new MouseDownEvent { button = 1 });
        Assert.Equal(new[] { "Examine", "Drop", "Split", "Eat" }, session.ContextOptions().Select(b => b.text));

        Choose(apples, "Examine");
        Assert.True(session.WaitForMessage("A crisp apple."), string.Join("|", session.Messages()));
        Choose(apples, "Split");
        // After the split, two stacks must exist, with labels "" and "2".
        Assert.True(ClientSession.TickUntil(() => Quantities() == ",2"), Quantities());
        // A new character is full: the server answers that it cannot eat yet.
        Choose(Elements().Single(e => e.QuantityLabel.text == "2"), "Eat");
        Assert.True(session.WaitForMessage("player is too full to eat an apple."), string.Join("|", session.Messages()));
        // The refused eat must leave both stacks as they were.
        Assert.Equal(",2", Quantities());

        Choose(Elements().Single(e => e.QuantityLabel.text == "2"), "Drop");
        // Passes once a single element remains and an Apple item image of quantity 2 lies on the
        // ground.
        Assert.True(ClientSession.TickUntil(() => Elements().Length == 1 && session.Images().Any(g => g.GetComponent<ItemImage>()?.Item is { Quantity: 2 } item && item.TypeData.Name == "Apple"), 20),
            Quantities() + string.Join("|", session.Messages()));
    }
}
