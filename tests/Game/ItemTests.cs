/*
 * Exercises item handling on units and in the world: inventory stacking and taking, the Split,
 * Drop, Take, Loot and Eat interactions run through Fx.Interact, the choice of best weapon and
 * armour, deep copying of items, and melee AttackResult outcomes with their text. Interaction
 * arguments are serialized as the item id followed by an integer count. The attack tests share
 * Duel, which sets a sword-wielding player named Bob against a named NPC or an unnamed wolf at a
 * chosen distance.
 */
using System;
using System.Linq;
using VoidKingdoms.Game;
using Xunit;

namespace Tests.Game;

// G3 items and inventories, G4 attack results and their text.
public class ItemTests
{
    [Fact]
    public void Inventory_StacksStackableItems_AndTakesAcrossStacksOrNothing()
    {
        // An inventory taken from a unit that is in no world, which is enough for stacking.
        var inventory = new Unit(Fx.UnitType()).Inventory;
        var arrows = Fx.ItemType("Arrow", stackable: true);
        var ore = Fx.ItemType("Ore");
        inventory.AddItem(Fx.Item(arrows, 5));
        // Stackable items of one type merge: 5 and 3 become one stack of 8.
        inventory.AddItem(Fx.Item(arrows, 3));
        Assert.Equal(8, Assert.Single(inventory.GetItems()).Quantity);
        // addToExistingStack false keeps the new 2 arrows as a separate stack.
        inventory.AddItem(Fx.Item(arrows, 2), addToExistingStack: false);
        Assert.Equal(2, inventory.GetItems(arrows).Count);

        // Ore is not stackable, so the stacks of 2 and 5 stay apart, 7 ore in all.
        inventory.AddItem(Fx.Item(ore, 2));
        inventory.AddItem(Fx.Item(ore, 5));
        // Asking for 8 of 7 returns null, and the later asserts show nothing was taken; an unknown
        // name also returns null.
        Assert.Null(inventory.TakeItems("Ore", 8));
        Assert.Null(inventory.TakeItems("Gold", 1));
        // Taking 4 uses up the stack of 2 and takes 2 from the stack of 5, leaving one stack of 3.
        Assert.Equal(4, inventory.TakeItems("Ore", 4).Quantity);
        Assert.Equal(3, Assert.Single(inventory.GetItems(ore)).Quantity);
        // The count adds all arrow stacks together, 8 plus 2.
        Assert.Equal(10, inventory.GetItemCount("Arrow"));
    }

    [Fact]
    public void SplitInteraction_SplitsPartOfAStack_AndFailsGracefullyForTheWholeStack()
    {
        var world = Fx.World(2, 1);
        var unit = Fx.Unit(world, 0, 0);
        var coins = Fx.Item(Fx.ItemType("Coin", stackable: true), 5);
        unit.Inventory.AddItem(coins);

        // Splitting all 5 off a stack of 5 fails and leaves the stack untouched.
        var whole = Fx.Interact(unit, unit, "Split", args: w => { coins.Id.Serialize(w); w.Write(5); });
        Assert.False(whole.IsSuccess);
        Assert.Equal(5, Assert.Single(unit.Inventory.GetItems()).Quantity);

        // A second unit cannot split an item held by another unit.
        var stranger = Fx.Interact(Fx.Unit(world, 0, 0), unit, "Split", args: w => { coins.Id.Serialize(w); w.Write(2); });
        Assert.False(stranger.IsSuccess);

        // Splitting 2 off leaves stacks of 2 and 3.
        var part = Fx.Interact(unit, unit, "Split", args: w => { coins.Id.Serialize(w); w.Write(2); });
        Assert.True(part.IsSuccess);
        Assert.Equal(new[] { 2, 3 }, unit.Inventory.GetItems().Select(i => i.Quantity).OrderBy(q => q).ToArray());
    }

    [Fact]
    public void DropInteraction_PutsPartOrAllOfAStackIntoTheWorldAtTheUnit()
    {
        var world = Fx.World(3, 1);
        var unit = Fx.Unit(world, 1, 0);
        var coins = Fx.Item(Fx.ItemType("Coin", stackable: true), 5);
        unit.Inventory.AddItem(coins);

        // Dropping 2 of 5 puts a new item of 2 at the unit's position while the original keeps 3
        // in the inventory.
        Assert.True(Fx.Interact(unit, unit, "Drop", args: w => { coins.Id.Serialize(w); w.Write(2); }).IsSuccess);
        var dropped = Assert.Single(world.ItemManager.GetItems());
        Assert.Equal(2, dropped.Quantity);
        Assert.Equal(unit.Position, dropped.Position);
        Assert.Equal(3, coins.Quantity);

        // Dropping more than the stack holds fails; dropping exactly all of it moves the original
        // item object itself into the world.
        Assert.False(Fx.Interact(unit, unit, "Drop", args: w => { coins.Id.Serialize(w); w.Write(4); }).IsSuccess);
        Assert.True(Fx.Interact(unit, unit, "Drop", args: w => { coins.Id.Serialize(w); w.Write(3); }).IsSuccess);
        Assert.Empty(unit.Inventory.GetItems());
        Assert.Contains(coins, world.ItemManager.GetItems());
        Assert.Same(world, coins.World);
    }

    [Fact]
    public void TakeInteraction_WalksToAWorldItemAndMovesItIntoTheInventory()
    {
        var world = Fx.World(4, 1);
        var unit = Fx.Unit(world, 0, 0);
        var pelt = Fx.Item(Fx.ItemType("Pelt"));
        pelt.SetPosition(world, world.Grid.GetWorldPosition(2, 0));

        // The pelt lies two cells away, so Take first walks the unit toward it; the x check below
        // shows the unit moved.
        Assert.True(Fx.Interact(unit, pelt, "Take").IsSuccess);

        Assert.Same(pelt, Assert.Single(unit.Inventory.GetItems()));
        Assert.Empty(world.ItemManager.GetItems());
        // Taking removes the item from the world and clears its World.
        Assert.Null(pelt.World);
        Assert.True(unit.Position.x > 1f);
    }

    [Fact]
    public void LootInteraction_TakesEverythingFromADeadUnitOnly()
    {
        var world = Fx.World(2, 1);
        var client = new TestClient();
        var looter = Fx.Unit(world, 0, 0);
        var victim = Fx.Unit(world, 0, 0, Fx.UnitType("Wolf"));
        victim.Inventory.AddItem(Fx.Item(Fx.ItemType("Pelt")));
        victim.Inventory.AddItem(Fx.Item(Fx.ItemType("Coin", stackable: true), 3));

        // Looting a living unit fails and leaves its inventory alone.
        Assert.False(Fx.Interact(looter, victim, "Loot", client).IsSuccess);
        Assert.Equal(2, victim.Inventory.GetItems().Count);

        victim.Health.HitPoints = 0;
        // Once hit points reach 0, looting succeeds, moves every item and removes the emptied body
        // from the world.
        Assert.True(Fx.Interact(looter, victim, "Loot", client).IsSuccess);

        Assert.Equal(2, looter.Inventory.GetItems().Count);
        Assert.Empty(victim.Inventory.GetItems());
        Assert.Null(victim.World);
        Assert.DoesNotContain(victim, world.UnitManager.GetUnits());
        // One message per item, tagged loot: the article and singular for one pelt, the plural for
        // the 3 coins.
        Assert.Equal(new[] { ("You loot a pelt.", "loot"), ("You loot 3 coins.", "loot") }, client.Messages);
    }

    [Fact]
    public void EatInteraction_RaisesSatisfaction_AndUsesUpOneFoodAtATime()
    {
        var world = Fx.World(2, 1);
        var unit = Fx.Unit(world, 0, 0);
        var apples = Fx.FoodItem(0.25f, quantity: 2);
        unit.Inventory.AddItem(apples);

        // A unit at its starting satisfaction is refused food, and the stack keeps both apples.
        Assert.False(Fx.Interact(unit, apples, "Eat").IsSuccess);
        Assert.Equal(2, apples.Quantity);

        unit.Hunger.Satisfaction = 0.5f;
        // 0.5 satisfaction plus 0.25 nourishment gives 0.75, and only one apple of the stack is
        // used.
        Assert.True(Fx.Interact(unit, apples, "Eat").IsSuccess);
        Assert.Equal(0.75f, unit.Hunger.Satisfaction, 3);
        Assert.Equal(1, apples.Quantity);

        unit.Hunger.Satisfaction = 0.5f;
        // Eating the last apple removes the emptied item from the inventory.
        Assert.True(Fx.Interact(unit, apples, "Eat").IsSuccess);
        Assert.Empty(unit.Inventory.GetItems());
    }

    [Fact]
    public void BestWeaponAndArmor_AreTheStrongestCarried_WithUnarmedAsFallback()
    {
        var unit = new Unit(Fx.UnitType());
        // With nothing carried the unit falls back to its unarmed attack and has no armour.
        Assert.Same(unit.UnarmedAttack, unit.GetBestMeleeWeapon());
        Assert.Null(unit.GetBestArmor());

        unit.Inventory.AddItem(Fx.WeaponItem(Fx.Weapon("Dagger", 3)));
        unit.Inventory.AddItem(Fx.WeaponItem(Fx.Weapon("Sword", 8)));
        unit.Inventory.AddItem(Fx.ArmorItem("Plate", 5));
        unit.Inventory.AddItem(Fx.ArmorItem("Leather", 1));

        // The highest maximum damage and the highest armour value win, whatever order the items
        // were added in.
        Assert.Equal(8, unit.GetBestMeleeWeapon().BaseMaximumDamage);
        Assert.Equal(5, unit.GetBestArmor().BaseArmor);
    }

    [Fact]
    public void ItemCopy_IsADeepCopyWithItsOwnIdAndBehaviours()
    {
        var data = Fx.Weapon("Sword", 8);
        var sword = Fx.WeaponItem(data);
        sword.Quantity = 3;

        // The copy gets a new id but shares the type data; its component is a new instance bound
        // to the copy that keeps the same component type data.
        var copy = sword.Copy();

        Assert.NotEqual(sword.Id, copy.Id);
        Assert.Same(sword.TypeData, copy.TypeData);
        Assert.Equal(3, copy.Quantity);
        var weapon = copy.GetComponent<MeleeWeaponItem>();
        Assert.NotSame(sword.GetComponent<MeleeWeaponItem>(), weapon);
        Assert.Same(copy, weapon.Item);
        Assert.Same(data, weapon.TypeData);
        // Quantities are independent after copying.
        copy.Quantity = 1;
        Assert.Equal(3, sword.Quantity);
    }

    // G4 attack results

    private static (Unit Attacker, Unit Target) Duel(float distance, int maxDamage, Sex targetSex = Sex.Female)
    {
        // Both units start on cell 0, then the target is moved distance metres along x; Sex.None
        // gives a plain wolf instead of a named NPC.
        var world = Fx.World(4, 1);
        var attacker = Fx.Player(world, 0, 0, "Bob", Sex.Male);
        attacker.Inventory.AddItem(Fx.WeaponItem(Fx.Weapon("Sword", maxDamage)));
        var target = targetSex == Sex.None ? Fx.Unit(world, 0, 0, Fx.UnitType("Wolf")) : Fx.Npc(world, 0, 0, "Alice", targetSex);
        target.Position = attacker.Position + new MagnaliumEngine.Vector3(distance, 0, 0);
        return (attacker, target);
    }

    [Fact]
    public void Attack_OutOfRange_DealsNoDamage_ButStillCostsTheCooldown()
    {
        // 3 m is beyond the sword's default reach of 0.5.
        var (bob, alice) = Duel(3f, 10);

        bob.PerformAttack(alice);

        // The out-of-range attempt is still the world's only event and starts the sword's 2 second
        // cooldown, while Alice keeps her 10 hit points.
        var result = Assert.IsType<AttackResult>(Assert.Single(bob.World.CurrentEvents));
        Assert.True(result.IsOutOfRange);
        Assert.Equal(10, alice.Health.HitPoints);
        Assert.Equal(TimeSpan.FromSeconds(2), bob.Actions.CooldownTime);
        // The distance is printed with one decimal, and he comes from Bob being male.
        Assert.Equal("Bob tries to attack Alice, but he is out of range at 3.0m.", result.ToString());
    }

    [Fact]
    public void Attack_AgainstArmorAtLeastTheMaximumDamage_IsAlwaysBlockedOrMissed()
    {
        var (bob, alice) = Duel(0f, 10);
        alice.Inventory.AddItem(Fx.ArmorItem("Plate", 10));

        // Thirty attacks, each rolling at most 10 against armour 10; the text check below needs at
        // least one of them to be a block rather than a miss.
        var results = Enumerable.Range(0, 30).Select(_ => AttackResult.Calculate(bob, alice)).ToList();

        Assert.All(results, r => Assert.True(r.IsBlocked || r.Type == AttackResultType.Missed));
        Assert.Equal(10, alice.Health.HitPoints);
        Assert.Equal("Bob tries to attack Alice, but she blocks the damage.", results.First(r => r.IsBlocked).ToString());
    }

    [Theory]
    [InlineData(Sex.Female, "Bob attacks Alice for {0} damage, killing her.")]
    [InlineData(Sex.None, "Bob attacks wolf for {0} damage, killing it.")]
    public void Attack_ThatKills_NamesTheVictimWithItsPronoun(Sex targetSex, string text)
    {
        AttackResult kill = null;
        // A roll can miss, so up to 20 fresh duels are tried until one kills a target left on 1
        // hit point.
        for (int i = 0; i < 20 && kill?.IsKill != true; i++)
        {
            var (bob, target) = Duel(0f, 1000, targetSex);
            target.Health.HitPoints = 1;
            kill = AttackResult.Calculate(bob, target);
        }

        Assert.True(kill.IsKill);
        Assert.False(kill.Target.IsAlive);
        // The named NPC is called by name with her, the wolf by its singular name with it.
        Assert.Equal(string.Format(text, kill.DamageValue), kill.ToString());
    }

    /// <summary>
    /// %S is the capitalised subject pronoun, %p the possessive and %r the reflexive, all taken
    /// from the subject's sex, while %o takes the object's sex; None gives it, its and itself.
    /// </summary>
    [Theory]
    [InlineData(Sex.Male, Sex.Female, "He said his dog bit her, then hurt himself.")]
    [InlineData(Sex.Female, Sex.Male, "She said her dog bit him, then hurt herself.")]
    [InlineData(Sex.None, Sex.None, "It said its dog bit it, then hurt itself.")]
    public void FormatPronouns_UsesSubjectSexForSubjectAndObjectSexForObject(Sex subject, Sex obj, string expected) =>
        Assert.Equal(expected, "%S said %p dog bit %o, then hurt %r.".FormatPronouns((Sex?)subject, (Sex?)obj));
}
