/*
 * Drives an autonomous beast on each tick once its action queue is ready. It rebuilds the lists of
 * tiles and units it can see. It then scores the visible living units of another type as prey.
 * Finally it either queues an attack on the best one or wanders to a random adjacent walkable
 * tile. UpdateVisibility, GetBestPrey and AdvanceTime share the visibility lists, so
 * UpdateVisibility must run first on each tick.
 */
using MagnaliumEngine;
using MagnaliumEngine.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VoidKingdoms.Game
{
    public class UnitBeastBehavior : UnitBehavior, ITemporal
    {
        private const int IDLE = 0;
        private const int SEARCHING = 1;
        private const int ATTACKING = 2;

        private int currentState = IDLE;

        private void UpdateVisibility()
        {
            // Update visibility
            visibleTiles.Clear();
            visibleUnits.Clear();

            // Returning here leaves both lists empty, so no prey is found and the search step
            // finds no tile to walk to.
            if (Unit.World == null || Unit.Grid == null || Unit.Tile == null) return;

            visibleTiles.AddRange(
                Unit.Grid.GetVisibleTiles(Unit.Tile.GridPosition,
                Unit.TypeData.VisibilityRange));

            foreach (var unit in Unit.World.UnitManager.GetUnits())
            {
                if (unit.Tile == null) continue;
                if (visibleTiles.Contains(unit.Tile)) visibleUnits.Add(unit);
            }
        }

        private Unit GetBestPrey()
        {
            var preys = new List<PreyScore?>();
            foreach (var unit in visibleUnits)
            {
                if (!unit.IsAlive) continue;
                // Comparing type names also drops the beast itself from its own prey list.
                if (unit.TypeData.Name == Unit.TypeData.Name) continue;

                preys.Add(new PreyScore()
                {
                    unit = unit,
                    distance = Vector3.Distance(Unit.Position, unit.Position),
                    hitPoints = unit.Health.HitPoints
                });
            }

            // Closer and weaker prey score higher: distance 2 with 10 hit points gives 1/20 =
            // 0.05, while distance 0.05 is clamped to 0.1 and gives 1/1 = 1. The list holds
            // nullable scores so FirstOrDefault yields null on an empty list and the method
            // returns null.
            return preys.OrderByDescending(p => p.Value.Score).FirstOrDefault()?.unit;
        }


        public void AdvanceTime(TimeSpan elapsed)
        {
            // Don't make a move if the unit currently has an action to perform
            if (!Unit.Actions.IsReady) return;

            UpdateVisibility();
            var prey = GetBestPrey();

            if (prey != null) currentState = ATTACKING;
            else currentState = SEARCHING;

            switch(currentState)
            {
                case SEARCHING:
                    // If the first queued action is already a move, the beast keeps walking rather
                    // than picking a new tile.
                    var move = Unit.Actions.GetAction(0) as UnitMoveAction;
                    if (move == null)
                    {
                        Unit.Actions.ClearActions();
                        var nextTiles = visibleTiles
                            .Where(t => t != Tile && t.TileType.Walkable && Tile
                            .GetNeighbors().Contains(t))
                            .ToArray();

                        if (!nextTiles.Any()) return;

                        var nextTile = nextTiles
                            .ElementAt(rng.Next(nextTiles.Length));
                        UnitMoveAction.Set(Unit, nextTile.Position);
                    }
                    break;
                case ATTACKING:
                    var attack = Unit.Actions.GetAction<UnitAttackAction>();
                    // The attack is reissued only for a new target, so an ongoing attack on the
                    // same prey is not restarted every tick.
                    if (attack == null || attack.Target != prey)
                    {
                        UnitAttackAction.Set(Unit, prey);
                    }
                    break;
            }
        }

        private readonly List<GridTile> visibleTiles = new List<GridTile>();
        private readonly List<Unit> visibleUnits = new List<Unit>();

        private static readonly Random rng = new Random();
        private struct PreyScore
        {
            public Unit unit;
            public float distance;
            public int hitPoints;

            /// <summary>
            /// Distance and hit points are multiplied, so doubling either halves the score; the 0.1
            /// floor keeps a zero distance from dividing by zero.
            /// </summary>
            public readonly float Score =>
                1f / (Mathf.Max(distance, 0.1f) * hitPoints);
        }


        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
        }
    }
}
