using MagnaliumEngine;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Server;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using VoidKingdoms.Net.Server;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Describes the health of a unit
    /// </summary>
    public class UnitHealth : UnitBehavior, ITemporal
    {

        /// <summary>
        /// The unit will never regenerate slower than once every this many seconds.
        /// </summary>
        private const float minimumRegenerationSeconds = 5f;

        /// <summary>
        /// The number of hit points that this unit heals every
        /// <see cref="regenerationMaximumCooldown"/>.
        /// </summary>
        private int regenerationAmount;

        /// <summary>
        /// How long this unit must wait between regenerations.
        /// </summary>
        private TimeSpan regenerationMaximumCooldown;

        /// <summary>
        /// How long until this unit's next regeneration.
        /// </summary>
        private TimeSpan regenerationCurrentCooldown;

        /// <summary>
        /// Only hit points and max hit points are saved; regeneration values are set again from
        /// outside, for example by UnitHunger.
        /// </summary>
        private int hitPoints = 10;
        private int maxHitPoints = 10;
        private float regenerationRate = 0f;

        /// <summary>
        /// The number of hit points the unit currently has remaining.
        /// If 0 the unit is dead.
        /// </summary>
        public int HitPoints
        {
            get
            {
                return hitPoints;
            }
            set
            {
                var oldHitPoints = hitPoints;
                hitPoints = value;
                // The event fires only on a real change, so clamping to an equal value raises
                // nothing.
                if (hitPoints != oldHitPoints) HitPointsChanged?.Invoke(oldHitPoints, hitPoints);
            }
        }

        /// <summary>
        /// The number of hit points that a unit has at full health.
        /// </summary>
        public int MaxHitPoints
        {
            get
            {
                return maxHitPoints;
            }
            set
            {
                maxHitPoints = value;
            }
        }

        /// <summary>
        /// The number of hit points a unit heals per second.
        /// Set to zero to disable health regeneration.
        /// </summary>
        public float RegenerationRate
        {
            get => regenerationRate;
            set
            {
                // Setting the same rate is ignored, so calling this every tick does not reset the
                // cooldown maths.
                if (regenerationRate == value) return;
                regenerationRate = value;
                RecalculateRegenerationStats();
            }
        }

        /// <summary>
        /// Health as a percentage of 1.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:P1}")]
        public float HitPointPercentage => (float)HitPoints / MaxHitPoints;

        /// <summary>
        /// Raised when this unit's hit points change.
        /// </summary>
        public event Action<int, int> HitPointsChanged;

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(HitPoints);
            writer.Write(MaxHitPoints);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            HitPoints = reader.ReadInt32();
            MaxHitPoints = reader.ReadInt32();
        }


        public void AdvanceTime(TimeSpan elapsed)
        {
            // A dead unit can't change
            if (hitPoints < 1) return;

            // Health regeneration is off - nothing to do
            if (regenerationRate <= 0) return;

            // Health is already full - nothing to do
            if (hitPoints >= maxHitPoints) return;

            // Wait until cooldown finished until next regeneration
            regenerationCurrentCooldown -= elapsed;
            // The cooldown starts at zero, so the first heal comes on the first tick after
            // regeneration is enabled.
            if (regenerationCurrentCooldown > TimeSpan.Zero) return;

            // Regenerate health
            ApplyHealing(regenerationAmount, allowOverhealing: false);

            // Reset cooldown for next regeneration
            regenerationCurrentCooldown = regenerationMaximumCooldown;
        }

        /// <summary>
        /// Updates the regeneration calculation fields based on the
        /// state of the unit.
        /// </summary>
        private void RecalculateRegenerationStats()
        {
            if (regenerationRate <= 0f)
            {
                regenerationAmount = 0;
                return;
            }

            // Assume base amount of 1, or higher if maximum cooldown is too fast
            regenerationAmount = 1;
            // Heals are grouped so that at least 5 s pass between them. At 1/60 HP/s, one heal of
            // 1 HP comes every 60 s; at 1 HP/s, 5 HP come every 5 s.
            regenerationMaximumCooldown = TimeSpan.FromSeconds(1 / regenerationRate);
            while (regenerationMaximumCooldown.TotalSeconds < minimumRegenerationSeconds)
            {
                regenerationAmount++;
                regenerationMaximumCooldown += TimeSpan.FromSeconds(1 / regenerationRate);
            }

            // If the cooldown is too long we shorten it
            if (regenerationCurrentCooldown > regenerationMaximumCooldown)
                regenerationCurrentCooldown = regenerationMaximumCooldown;
        }

        /// <summary>
        /// Applies damage to this unit, subtracting the value from its <see cref="HitPoints"/><para/>
        /// E.g. if hit points are 20 and the damage is 5, this unit's hit points drop to 15
        /// </summary>
        /// <param name="value">The number of hit points to 
        /// subtract from this unit.  (Always a positive number)</param>
        public void ApplyDamage(int value)
        {
            // Negative damage counts as zero, so damage never heals. Hit points are not floored at
            // 0 and can go negative.
            HitPoints -= Math.Max(0, value);
        }


        /// <summary>
        /// Heals this unit by the given amount, up to <see cref="MaxHitPoints"/> 
        /// unless <paramref name="allowOverhealing"/> is true.<para/>
        /// E.g. if health is 20, max health is 25 and the healing value is 10,
        /// then health increases to 25.
        /// </summary>
        /// <param name="value">The amount by which this unit should be healed.
        /// Always a positive number.</param>
        /// <param name="allowOverhealing">If false, the value determined for healing will never
        /// cause health to exceed <see cref="MaxHitPoints"/></param>
        public void ApplyHealing(int value, bool allowOverhealing = false)
        {
            // Healing goes through HitPoints, so the change event fires for the raise and again
            // for the clamp back to max.
            HitPoints += Math.Max(0, value);
            // Entity health cannot remain above max health
            if (hitPoints <= maxHitPoints || allowOverhealing) return;
            HitPoints = MaxHitPoints;
        }

        /// <summary>
        /// Restored this unit's health to maximum.
        /// </summary>
        /// <param name="command">The command sent from the client.</param>
        [Command(null)]
        public void Heal(CommandToServer command)
        {
            IGameClient client = command.Client as IGameClient;
            // Only clients with an admin account can heal; any other caller is silently ignored.
            if (client == null || !client.Account.IsAdmin) return;

            HitPoints = maxHitPoints;
            Debug.LogGame(Unit?.ToString() + " has been healed.");
        }

        /// <summary>
        /// Gets a description of the condition of this unit.
        /// </summary>
        /// <returns>A description of the current condition.</returns>
        public string GetConditionString()
        {
            float condition = HitPointPercentage;
            // Above 100% is only possible through overhealing or setting HitPoints directly.
            if (condition > 1f)
                return "Bolstered";
            else if (condition >= 1f)
                return "Healthy";
            else if (condition >= 0.875f)
                return "Superficially Injured";
            else if (condition >= 0.75f)
                return "Slightly Injured";
            else if (condition >= 0.5f)
                return "Moderately Injured";
            else if (condition >= 0.25f)
                return "Severely Injured";
            else if (condition >= 0.125f)
                return "Critically Injured";
            else if (condition > 0f)
                return "Gravely Injured";
            else
                return "Incapacitated";
        }

    }
}
