/*
 * Lowers a living unit's satisfaction over time. While satisfaction is above 0.5 it sets health
 * regeneration to 1/60 hit points per second, and otherwise turns it off. Through UnitHealth that
 * rate yields one hit point every 60 seconds.
 */
using MagnaliumEngine.Data;
using System;
using System.IO;

namespace VoidKingdoms.Game
{
    public class UnitHunger : UnitBehavior, ITemporal
    {
        private float satisfaction = 1f;
        private float satisfactionFallRate = 1.1574074e-05f;

        public float Satisfaction
        {
            get
            {
                return satisfaction;
            }
            set
            {
                satisfaction = value;
            }
        }

        public float SatisfactionFallRate
        {
            get
            {
                return satisfactionFallRate;
            }
            set
            {
                satisfactionFallRate = value;
            }
        }

        public void AdvanceTime(TimeSpan elapsed)
        {
            if (!Unit.IsAlive) return;
            // For example, 10 seconds at a fall rate of 0.01 removes 0.1.
            satisfaction -= (float)elapsed.TotalSeconds * SatisfactionFallRate;

            if (satisfaction > 0.5f) Unit.Health.RegenerationRate = 1f / 60f;
            else Unit.Health.RegenerationRate = 0f;

            // The clamp runs after the threshold check, which it doesn't affect, since any
            // negative value is already below 0.5.
            if (satisfaction < 0f) satisfaction = 0f;
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(Satisfaction);
            writer.Write(SatisfactionFallRate);
        }

        /// <summary>
        /// Reads the two floats in the same order Serialize writes them.
        /// </summary>
        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            Satisfaction = reader.ReadSingle();
            SatisfactionFallRate = reader.ReadSingle();
        }
    }
}
