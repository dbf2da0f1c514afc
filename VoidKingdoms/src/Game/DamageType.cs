using System;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// I'm actually going off D&D damage types here surprisingly...
    /// </summary>
    [Flags]
    public enum DamageType
    {
        /// <summary>
        /// Undefined is zero, so it is present in every value when tested with HasFlag.
        /// </summary>
        Undefined,

        /// <summary>
        /// Each member is a separate bit, so one attack can combine types, e.g. Fire | Slashing =
        /// 9.
        /// </summary>
        Slashing = 1,
        Bludgeoning = 2,
        Piercing = 4,

        Fire = 8,
        Frost = 16,
        Shock = 32,
        Poison = 64,

        Starvation = 128,
        Suffocation = 256,

        Magic = 512,
        Force = 1024,
        Psychic = 2048,
        Light = 4096,
        Darkness = 8192
    }
}
