using System;
using System.IO;
using MagnaliumEngine;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Keeps a unit attacking its target: it walks into the reach of its best weapon, then strikes
    /// whenever the unit is ready, until either of them is dead or they are in different worlds.
    /// </summary>
    public class UnitAttackAction : UnitAction
    {
        private Unit target;
        private EntityId? targetId;

        /// <summary>
        /// A target read from a stream is looked up by id in the unit's world.
        /// </summary>
        public Unit Target => target ?? (targetId.HasValue ? Unit?.World?.UnitManager.GetUnit(targetId.Value) : null);

        public override bool IsCompleted() =>
            Target is not { IsAlive: true } || !Unit.IsAlive || Target.World != Unit.World;

        public override void PerformAction(TimeSpan elapsed)
        {
            if (IsCompleted())
                return;

            var distance = Vector3.Distance(Unit.Position, Target.Position);
            if (distance > Unit.GetBestMeleeWeapon().BaseMaximumRange)
            {
                // The walk goes ahead of this action, which resumes once the unit has arrived.
                var move = UnitMoveAction.Add(Unit, Target.Position, insertAtIndex: 0);
                move.PerformAction(elapsed);
                return;
            }

            if (Unit.Actions.IsReady)
                Unit.PerformAttack(Target);
        }

        public override void Serialize(BinaryWriter writer)
        {
            var id = Target?.Id ?? targetId;
            writer.Write(id.HasValue);
            if (id.HasValue)
                id.Value.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader)
        {
            target = null;
            targetId = reader.ReadBoolean() ? EntityId.Deserialize(reader) : null;
        }

        /// <summary>
        /// Makes attacking the target the unit's only action.
        /// </summary>
        public static UnitAttackAction Set(Unit unit, Unit target) => unit.Actions
            .SetAction<UnitAttackAction>(a => a.target = target);

        public override string ToString() => $"Attacking {Target?.Name}.";
    }
}
