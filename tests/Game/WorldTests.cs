/*
 * Tests grid geometry, line of sight, pathfinding, walkable islands, hex cube coordinates, world
 * lookup and the world clock. Each test builds its own world or grid through the Fx helpers, edits
 * tiles, then checks what the engine reports. No state is shared between tests. The Visible helper
 * feeds the line-of-sight cases a one-row world.
 */
using System;
using System.Linq;
using MagnaliumEngine;
using VoidKingdoms.Game;
using Xunit;

namespace Tests.Game;

// G1 worlds and grid, G9 world clock.
public class WorldTests
{
    [Fact]
    public void Grid_ConvertsWorldAndGridPositionsBothWays_AndNeighboursTouch()
    {
        // A 6 by 5 grid with spacing 2. Neighbour centres sit exactly 2 apart, and 0.8 is under
        // half of that, so each offset point still maps back to its own tile.
        var grid = new Grid(6, 5, 2f);
        var offsets = new[] { new Vector3(0.8f, 0, 0), new Vector3(-0.8f, 0, 0), new Vector3(0, 0, 0.8f), new Vector3(0, 0, -0.8f) };

        foreach (var p in grid.GetPositions())
        {
            var centre = grid.GetWorldPosition(p);
            Assert.Equal(p, grid.GetGridPosition(centre));
            foreach (var offset in offsets)
                Assert.Equal(p, grid.GetGridPosition(centre + offset));
            foreach (var neighbour in grid.GetNeighbors(p))
                Assert.Equal(2f, Vector3.Distance(centre, neighbour.Position), 3);
        }

        // (2,3) is interior and keeps all six neighbours. The corner (0,0) has only three in
        // bounds, and with includeOutOfBounds the missing three come back as null entries.
        Assert.Equal(6, grid.GetNeighbors(new GridPosition(2, 3)).Length);
        Assert.Equal(3, grid.GetNeighbors(new GridPosition(0, 0)).Length);
        Assert.Equal(3, grid.GetNeighbors(new GridPosition(0, 0), includeOutOfBounds: true).Count(t => t == null));
        // A point outside the grid yields null rather than throwing.
        Assert.Null(grid.GetTile(new Vector3(-10, 0, 0)));
    }

    /// <summary>
    /// Builds an 8 by 1 row, optionally puts one special tile at column `at`, and returns the
    /// sorted X of every tile visible from (0,0) within range. A null special leaves the row plain.
    /// </summary>
    private static int[] Visible(GridTileType special, int at, int range)
    {
        var world = Fx.World(8, 1);
        if (special != null) Fx.SetTiles(world, special, (at, 0));
        return world.Grid.GetVisibleTiles(new GridPosition(0, 0), range).Select(t => t.GridPosition.X).OrderBy(x => x).ToArray();
    }

    [Fact]
    public void GetVisibleTiles_MountainsBlockAndRaise_SeaAndVoidRevealTheFarSide()
    {
        // Plain range 2 sees 0 to 2. A mountain at 1 is seen but hides 2. Standing on a mountain
        // stretches sight to 3. Sea at 2 reveals 3 beyond range 2, and void at 1 with range 1
        // reveals 2.
        Assert.Equal(new[] { 0, 1, 2 }, Visible(null, 0, 2));
        Assert.Equal(new[] { 0, 1 }, Visible(Fx.Mountain(), 1, 2));
        Assert.Equal(new[] { 0, 1, 2, 3 }, Visible(Fx.Mountain(), 0, 2));
        Assert.Equal(new[] { 0, 1, 2, 3 }, Visible(Fx.Sea(), 2, 2));
        Assert.Equal(new[] { 0, 1, 2 }, Visible(Fx.Void(), 1, 1));
    }

    [Fact]
    public void Pathfinding_GoesAroundUnwalkableTiles_AndFindsNothingWhenWalledOff()
    {
        var world = Fx.World(5, 5);
        // The wall fills column 2 except row 4, leaving (2,4) as the only gap.
        Fx.SetTiles(world, Fx.Wall(), (2, 0), (2, 1), (2, 2), (2, 3));
        var unit = Fx.Unit(world, 0, 0);
        var target = world.Grid.GetWorldPosition(4, 0);

        var path = new GridPathfinding().FindPath(unit, target);

        Assert.Equal(unit.Position, path[0]);
        Assert.Equal(target, path[^1]);
        // Samples each segment at quarter points, so a straight step that cuts through a wall is
        // caught even when both ends are walkable.
        var crossed = path.Zip(path.Skip(1), (a, b) => new[] { 0.25f, 0.5f, 0.75f }.Select(t => world.Grid.GetTile(Vector3.Lerp(a, b, t))))
            .SelectMany(tiles => tiles).ToList();
        Assert.All(crossed, tile => Assert.True(tile.TileType.Walkable));
        Assert.Contains(crossed, tile => tile.GridPosition == new GridPosition(2, 4));

        // Closing the gap leaves no route, so FindPath returns null.
        Fx.SetTiles(world, Fx.Wall(), (2, 4));
        Assert.Null(new GridPathfinding().FindPath(unit, target));
        var start = unit.Position;
        // With no path, the move action reports completed at once, and five seconds later the unit
        // has not moved.
        Assert.True(UnitMoveAction.Set(unit, target).IsCompleted());
        world.AdvanceTime(TimeSpan.FromSeconds(5));
        Assert.Equal(start, unit.Position);
    }

    [Fact]
    public void TileIslands_AreWalkableRegionsSeparatedByUnwalkableTiles()
    {
        var world = Fx.World(5, 5);
        // A sea column at x=2 splits the 5 by 5 grid into two 2 by 5 halves of 10 tiles each.
        Fx.SetTiles(world, Fx.Sea(), Enumerable.Range(0, 5).Select(z => (2, z)).ToArray());

        var islands = TileIsland.GetIslands(world.Grid);

        Assert.Equal(new[] { 10, 10 }, islands.Select(i => i.Tiles.Count).ToArray());
        Assert.All(islands, island =>
        {
            Assert.DoesNotContain(island.Tiles, t => t.GridPosition.X == 2);
            // A single distinct value means no island mixes tiles from both sides of the sea.
            Assert.Single(island.Tiles.Select(t => t.GridPosition.X < 2).Distinct());
        });
    }

    [Fact]
    public void HexCubeCoordinates_MirrorGridPositionsAndNeighbours()
    {
        var grid = new Grid(6, 6, 1f);
        foreach (var p in grid.GetPositions())
        {
            var cube = HexCubeCoordinate.FromGridPosition(p);
            Assert.Equal(0, cube.Q + cube.R + cube.S);
            Assert.Equal(p, cube.ToGridPosition());

            var cubeNeighbours = Enumerable.Range(0, 6).Select(i => cube.GetNeighbor(i).ToGridPosition());
            // Compared as sets, so the order of cube directions does not matter.
            Assert.True(cubeNeighbours.ToHashSet().SetEquals(grid.GetNeighborPositions(p, includeOutOfBounds: true)), $"neighbours of {p}");
            Assert.All(grid.GetPositions(), o => Assert.Equal(cube.Distance(HexCubeCoordinate.FromGridPosition(o)), p.DistanceTo(o)));
        }

        var centre = new HexCubeCoordinate(0, 0, 0);
        // Radius 2 gives 6 times 2, or 12 cells, and range 1 gives the centre plus six.
        var ring = centre.GetRing(2);
        Assert.Equal(12, ring.Distinct().Count());
        Assert.All(ring, c => Assert.Equal(2, centre.Distance(c)));
        Assert.Equal(7, centre.GetRange(1).Length);
    }

    [Fact]
    public void WorldManager_FindsWorldsByEqualIdentifiers_AndKeywordsMustComeFromTheirOwnList()
    {
        var manager = new WorldManager();
        var nexus = Fx.World(2, 2, name: "Nexus");
        var keywords = new World(new WorldKeywords("Calm", "Arid", "Oasis"), new Grid(2, 2, 1f));
        manager.AddWorld(nexus);
        manager.AddWorld(keywords);

        // Lookup uses a freshly built identifier, so worlds are matched by equal value, not by
        // reference.
        Assert.Same(nexus, manager.GetWorld(new SpecialWorldName("Nexus")));
        Assert.Same(keywords, manager.GetWorld(new WorldKeywords("Calm", "Arid", "Oasis")));
        Assert.Same(keywords, manager.GetWorld(IWorldIdentifier.WORLD_KEYWORDS, "Calm//Arid/Oasis"));
        Assert.Same(keywords, manager.GetWorld(IWorldIdentifier.Deserialize(Fx.Reader(keywords.Identifier.Serialize))));
        // Keyword order matters, and a two-keyword string does not match a three-keyword world.
        Assert.Null(manager.GetWorld(new WorldKeywords("Arid", "Calm", "Oasis")));
        Assert.Null(manager.GetWorld(IWorldIdentifier.WORLD_KEYWORDS, "Calm/Arid"));
        Assert.Null(manager.GetWorld(null));
        Assert.Throws<ArgumentException>(() => manager.AddWorld(Fx.World(1, 1, name: "Nexus")));

        // Each keyword must come from the list for its own slot, with matching case.
        var lists = new KeywordLists();
        Assert.True(lists.CheckKeywordsValid(new WorldKeywords("Calm", "Arid", "Oasis")));
        Assert.False(lists.CheckKeywordsValid(new WorldKeywords("Arid", "Calm", "Oasis")));
        Assert.False(lists.CheckKeywordsValid(new WorldKeywords("calm", "Arid", "Oasis")));
    }

    [Fact]
    public void ScheduledEvents_ComeDueAfterTheirDelay_NotBefore_AndOnlyOnce()
    {
        var world = Fx.World(3, 1);
        var sound = world.PlaySound("boom", Vector3.zero, null, delayMs: 500);
        Assert.Empty(world.CurrentEvents);

        // At 499 ms the delay has not elapsed. One more millisecond reaches exactly 500, and the
        // event moves from scheduled to current.
        world.AdvanceTime(TimeSpan.FromMilliseconds(499));
        Assert.Empty(world.CurrentEvents);
        world.AdvanceTime(TimeSpan.FromMilliseconds(1));
        Assert.Same(sound, Assert.Single(world.CurrentEvents));
        Assert.Empty(world.ScheduledEvents);

        // After clearing, further time does not fire the sound again, while an undelayed sound
        // appears at once.
        world.ClearCurrentEvents();
        world.AdvanceTime(TimeSpan.FromSeconds(10));
        Assert.Empty(world.CurrentEvents);
        Assert.Contains(world.PlaySound("click", Vector3.zero), world.CurrentEvents);
    }

    [Fact]
    public void PlaySoundEvent_IsVisibleOnlyToClientsWhoseObserverSeesTheSource()
    {
        var world = Fx.World(12, 1);
        var near = Fx.Unit(world, 0, 0);
        var source = Fx.Unit(world, 2, 0);
        var far = Fx.Unit(world, 11, 0);
        var nearClient = new TestClient(controlUnit: near);
        var farClient = new TestClient(controlUnit: far);
        // Each observer is updated from its own unit so the client's view reflects where that unit
        // stands.
        nearClient.Observer.UpdateGhosts(near, out _);
        farClient.Observer.UpdateGhosts(far, out _);

        var growl = source.PlaySound("growl");
        // The source at x=2 is within the near unit's sight, but x=11 is too far.
        Assert.True(growl.IsVisible(nearClient));
        Assert.False(growl.IsVisible(farClient));

        var splash = world.PlaySound("splash", world.Grid.GetWorldPosition(1, 0));
        Assert.True(splash.IsVisible(nearClient));
        Assert.False(splash.IsVisible(farClient));
    }
}
