using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// A unit's schedule of actions, run first to last, and its attack cooldown.
    /// </summary>
    public class UnitActions : UnitBehavior, ITemporal
    {
        private readonly List<UnitAction> actions = new List<UnitAction>();

        /// <summary>
        /// The action being performed, or null when there is nothing to do.
        /// </summary>
        public UnitAction Current => actions.FirstOrDefault();

        /// <summary>
        /// Time left before the unit may attack again; counted down by elapsed time.
        /// </summary>
        public TimeSpan CooldownTime { get; set; }

        /// <summary>
        /// True once the cooldown has run out.
        /// </summary>
        public bool IsReady => CooldownTime <= TimeSpan.Zero;

        public UnitAction GetAction(int index) => index >= 0 && index < actions.Count ? actions[index] : null;

        public T GetAction<T>() where T : UnitAction => actions.OfType<T>().FirstOrDefault();

        public void ClearActions() => actions.Clear();

        /// <summary>
        /// Replaces the whole schedule with a new action.
        /// </summary>
        public T SetAction<T>(Action<T> configure) where T : UnitAction, new()
        {
            ClearActions();
            return AddAction(configure);
        }

        /// <summary>
        /// Appends a new action, or inserts it at the given index.
        /// </summary>
        public T AddAction<T>(Action<T> configure, int? insertAtIndex = null) where T : UnitAction, new()
        {
            var action = new T { Unit = Unit };
            configure?.Invoke(action);

            if (insertAtIndex.HasValue)
                actions.Insert(Math.Clamp(insertAtIndex.Value, 0, actions.Count), action);
            else
                actions.Add(action);

            return action;
        }

        /// <summary>
        /// Counts the cooldown down, then performs the current action, dropping it once completed.
        /// </summary>
        public void AdvanceTime(TimeSpan elapsed)
        {
            CooldownTime = CooldownTime > elapsed ? CooldownTime - elapsed : TimeSpan.Zero;

            // The dead do nothing.
            if (!Unit.IsAlive)
            {
                ClearActions();
                return;
            }

            // Completed actions are dropped until one is left to perform.
            var current = Current;
            while (current is not null && current.IsCompleted())
            {
                actions.Remove(current);
                current = Current;
            }

            if (current is null)
                return;

            current.PerformAction(elapsed);

            if (current.IsCompleted())
                actions.Remove(current);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(CooldownTime.Ticks);
            writer.Write(actions.Count);

            foreach (var action in actions)
            {
                writer.Write(action.GetType().Name);
                action.Serialize(writer);
            }
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            CooldownTime = TimeSpan.FromTicks(reader.ReadInt64());
            actions.Clear();

            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var typeName = reader.ReadString();
                var type = TypeCatalog.GetType<UnitAction>(typeName) ?? throw new InvalidDataException("Could not find type in UnitAction type catalog: \"" + typeName + "\"");
                var action = (UnitAction)Activator.CreateInstance(type);
                action.Unit = Unit;
                action.Deserialize(reader);
                actions.Add(action);
            }
        }
    }
}
