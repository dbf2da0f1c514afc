/*
 * Tests unit state that changes over time: damage, healing and batched regeneration, condition
 * text, hunger falling with world time and gating regeneration, step-by-step movement with its
 * time cost, and the move, attack and beast actions that world ticks drive. Most tests advance a
 * small grid world with AdvanceTime and then read positions, hit points, the action queue or the
 * world's current events.
 */
using System;
using System.Linq;
using MagnaliumEngine;
using VoidKingdoms.Game;
using Xunit;

namespace Tests.Game;

// G2 units: health, hunger, movement and the actions a unit performs over world time.
public class UnitTests
{
    [Fact]
    public void Health_TakesDamage_HealsUpToMax_AndRegeneratesInBatches()
    {
        // A unit's health can be used without a world.
        var health = new Unit(Fx.UnitType()).Health;
        health.MaxHitPoints = 20;
        health.HitPoints = 20;

        health.ApplyDamage(18);
        // Negative damage is ignored rather than healing: 20 minus 18 leaves 2.
        health.ApplyDamage(-5);
        Assert.Equal(2, health.HitPoints);

        health.RegenerationRate = 1f; // 1 HP/s is paid as 5 HP every 5 s
        // The first batch is paid at once: 2 becomes 7 after only 100 ms.
        health.AdvanceTime(TimeSpan.FromMilliseconds(100));
        Assert.Equal(7, health.HitPoints);
        // Another 4 s, 4.1 s in all, pays nothing; the next second completes the 5 s batch, taking
        // 7 to 12.
        health.AdvanceTime(TimeSpan.FromSeconds(4));
        Assert.Equal(7, health.HitPoints);
        health.AdvanceTime(TimeSpan.FromSeconds(1));
        Assert.Equal(12, health.HitPoints);

        // Healing stops at the maximum of 20 unless overhealing is allowed, which reaches 25.
        health.ApplyHealing(100);
        Assert.Equal(20, health.HitPoints);
        health.ApplyHealing(5, allowOverhealing: true);
        Assert.Equal(25, health.HitPoints);

        health.HitPoints = 0;
        // A unit at 0 hit points does not regenerate.
        health.AdvanceTime(TimeSpan.FromSeconds(10));
        Assert.Equal(0, health.HitPoints);
    }

    [Fact]
    public void Regeneration_NeverLowersAnOverhealedUnit()
    {
        var health = new Unit(Fx.UnitType()).Health;
        // Overhealing by 5 gives 15; regeneration must leave a value above the maximum untouched.
        health.ApplyHealing(5, allowOverhealing: true);
        health.RegenerationRate = 1f;
        health.AdvanceTime(TimeSpan.FromSeconds(1));
        Assert.Equal(15, health.HitPoints);
    }

    [Theory]
    [InlineData(17, "Bolstered")]
    [InlineData(16, "Healthy")]
    [InlineData(14, "Superficially Injured")]
    [InlineData(13, "Slightly Injured")]
    [InlineData(8, "Moderately Injured")]
    [InlineData(4, "Severely Injured")]
    [InlineData(2, "Critically Injured")]
    [InlineData(1, "Gravely Injured")]
    [InlineData(0, "Incapacitated")]
    public void ConditionText_FollowsTheShareOfHitPointsLeft(int hitPoints, string expected)
    {
        // With a maximum of 16 the rows mark the bands: 17 is above the maximum, 14 is 87.5%, 13
        // is 81.25%, 8 half, 4 a quarter, 2 an eighth, 1 a sixteenth and 0 none.
        var health = new Unit(Fx.UnitType()).Health;
        health.MaxHitPoints = 16;
        health.HitPoints = hitPoints;
        Assert.Equal(expected, health.GetConditionString());
    }

    [Fact]
    public void Hunger_FallsOverWorldTime_AndOnlyAWellFedUnitRegenerates()
    {
        var world = Fx.World(2, 1);
        var fed = Fx.Unit(world, 0, 0);
        var hungry = Fx.Unit(world, 1, 0);
        fed.Health.HitPoints = 5;
        hungry.Health.HitPoints = 5;
        // 0.4 satisfaction is low enough to stop regeneration, as the hungry unit's unchanged 5
        // hit points show.
        hungry.Hunger.Satisfaction = 0.4f;

        // At default settings a fed unit gains 1 hit point in its first 3 seconds and 1 more over
        // the next 60.
        for (int i = 0; i < 3; i++) world.AdvanceTime(TimeSpan.FromSeconds(1));
        Assert.Equal(6, fed.Health.HitPoints);
        world.AdvanceTime(TimeSpan.FromSeconds(60));
        Assert.Equal(7, fed.Health.HitPoints);
        Assert.Equal(5, hungry.Health.HitPoints);

        // Six more hours take the fed unit's satisfaction to about 0.75; 48 more leave the hungry
        // unit at exactly 0, not below it.
        world.AdvanceTime(TimeSpan.FromHours(6));
        Assert.Equal(0.75f, fed.Hunger.Satisfaction, 2);
        world.AdvanceTime(TimeSpan.FromHours(48));
        Assert.Equal(0f, hungry.Hunger.Satisfaction);
    }

    [Fact]
    public void MoveTowards_LandsExactlyOnATargetInReach_AndRefusesWithoutSpeedOrWalkableGround()
    {
        var world = Fx.World(3, 1);
        var unit = Fx.Unit(world, 0, 0); // 0.5 m/s
        var near = unit.Position + new Vector3(0.3f, 0, 0);

        // 0.3 m at 0.5 m/s needs 0.6 s, so the unit lands on the target and reports only the time
        // used, not the full second.
        var used = unit.Movement.MoveTowards(near, TimeSpan.FromSeconds(1));
        Assert.Equal(near, unit.Position);
        Assert.Equal(0.6, used.TotalSeconds, 3);

        // A far target uses the whole second: 0.5 m more, from x 0.3 to 0.8.
        used = unit.Movement.MoveTowards(world.Grid.GetWorldPosition(2, 0), TimeSpan.FromSeconds(1));
        Assert.Equal(TimeSpan.FromSeconds(1), used);
        Assert.Equal(0.8f, unit.Position.x, 4);

        unit.Movement.MoveSpeed = 0;
        // Zero speed returns zero time without moving.
        Assert.Equal(TimeSpan.Zero, unit.Movement.MoveTowards(Vector3.zero, TimeSpan.FromSeconds(1)));
        unit.Movement.MoveSpeed = 0.5f;
        // Once tile (1,0) is a wall the move is refused with zero time and the unit stays at 0.8.
        Fx.SetTiles(world, Fx.Wall(), (1, 0));
        Assert.Equal(TimeSpan.Zero, unit.Movement.MoveTowards(Vector3.zero, TimeSpan.FromSeconds(1)));
        Assert.Equal(0.8f, unit.Position.x, 4);
    }

    [Fact]
    public void MoveTowards_OnSlowGround_ReportsTheTimeItReallyTook()
    {
        var mud = Fx.Tile("Mud");
        mud.WalkSpeed = 0.5f;
        var unit = Fx.Unit(Fx.World(2, 1, mud), 0, 0);
        // Mud halves the 0.5 m/s speed to 0.25 m/s, so 0.2 m takes 0.8 s.
        Assert.Equal(0.8, unit.Movement.MoveTowards(unit.Position + new Vector3(0.2f, 0, 0), TimeSpan.FromSeconds(1)).TotalSeconds, 3);
    }

    [Fact]
    public void MoveAction_WalksTheUnitAlongItsPathAsWorldTimePasses()
    {
        var world = Fx.World(5, 1);
        var unit = Fx.Unit(world, 0, 0);
        var destination = world.Grid.GetWorldPosition(3, 0);

        var move = UnitMoveAction.Set(unit, destination);
        // Two seconds at 0.5 m/s cover 1 m of the 3 m path, and the move action is still current.
        world.AdvanceTime(TimeSpan.FromSeconds(2));

        Assert.Equal(1f, unit.Position.x, 3);
        Assert.Same(move, unit.Actions.Current);
        // After ten more seconds the unit stands on the destination and the finished action has
        // left the queue.
        world.AdvanceTime(TimeSpan.FromSeconds(10));
        Assert.Equal(destination, unit.Position);
        Assert.Null(unit.Actions.Current);
    }

    [Fact]
    public void AttackAction_StrikesATargetInReach_ThenWaitsOutItsCooldown()
    {
        var world = Fx.World(3, 1);
        var attacker = Fx.Unit(world, 0, 0);
        var target = Fx.Unit(world, 0, 0, Fx.UnitType("Wolf"));
        // 1000 hit points keep the target alive through every strike.
        target.Health.MaxHitPoints = target.Health.HitPoints = 1000;

        UnitAttackAction.Set(attacker, target);
        // The target shares the attacker's cell, so the first 100 ms tick already strikes.
        world.AdvanceTime(TimeSpan.FromMilliseconds(100));

        var result = Assert.IsType<AttackResult>(Assert.Single(world.CurrentEvents));
        Assert.Same(attacker, result.Attacker);
        Assert.Same(target, result.Target);
        Assert.True(attacker.Actions.CooldownTime > TimeSpan.Zero);
        Assert.False(attacker.Actions.IsReady);

        // Clearing the first strike's events lets the next strike be seen on its own: none by 1.1
        // s after it, one by 2.1 s.
        world.ClearCurrentEvents();
        world.AdvanceTime(TimeSpan.FromSeconds(1));
        Assert.Empty(world.CurrentEvents);
        world.AdvanceTime(TimeSpan.FromSeconds(1));
        Assert.Single(world.CurrentEvents);
    }

    [Fact]
    public void AttackAction_WalksToATargetOutOfReachFirst_AndEndsWhenTheTargetDies()
    {
        var world = Fx.World(6, 1);
        var attacker = Fx.Unit(world, 0, 0);
        var target = Fx.Unit(world, 4, 0, Fx.UnitType("Wolf"));
        target.Health.MaxHitPoints = target.Health.HitPoints = 1000;

        var attack = UnitAttackAction.Set(attacker, target);
        // The target is 4 cells away, so the attack action first puts a move action ahead of
        // itself in the queue.
        world.AdvanceTime(TimeSpan.FromSeconds(1));

        Assert.Empty(world.CurrentEvents);
        Assert.IsType<UnitMoveAction>(attacker.Actions.Current);
        Assert.Same(attack, attacker.Actions.GetAction(1));
        // One second at 0.5 m/s moves the attacker 0.5 m without striking.
        Assert.Equal(0.5f, attacker.Position.x, 3);

        // Ticks one second at a time, up to 20, until the first strike; by then the attacker
        // stands on the target's position.
        for (int i = 0; i < 20 && world.CurrentEvents.Count == 0; i++) world.AdvanceTime(TimeSpan.FromSeconds(1));
        var result = Assert.IsType<AttackResult>(Assert.Single(world.CurrentEvents));
        Assert.False(result.IsOutOfRange);
        Assert.Equal(target.Position, attacker.Position);

        target.Health.HitPoints = 0;
        // Once the target is dead the attack action ends within three seconds, leaving the queue
        // empty.
        world.AdvanceTime(TimeSpan.FromSeconds(3));
        Assert.Null(attacker.Actions.Current);
    }

    [Fact]
    public void Beast_AttacksLivingPreyOfAnotherTypeInSight_ButNotItsOwnKind()
    {
        var world = Fx.World(6, 1);
        // The second wolf shares this type instance, and the beast does not target it.
        var wolf = Fx.UnitType("Wolf", visibility: 2);
        var beast = Fx.Unit(world, 0, 0, wolf);
        beast.AddComponent<UnitBeastBehavior>();
        Fx.Unit(world, 1, 0, wolf);
        var deer = Fx.Unit(world, 2, 0, Fx.UnitType("Deer"));
        // A dead deer in sight is ignored: after one tick the beast has no attack action.
        deer.Health.HitPoints = 0;

        world.AdvanceTime(TimeSpan.FromMilliseconds(100));
        Assert.Null(beast.Actions.GetAction<UnitAttackAction>());

        // Once the deer is alive again, the next tick gives the beast an attack action against it
        // and not against the nearer wolf.
        deer.Health.HitPoints = 10;
        world.AdvanceTime(TimeSpan.FromMilliseconds(100));
        Assert.Same(deer, beast.Actions.GetAction<UnitAttackAction>()?.Target);
    }
}
