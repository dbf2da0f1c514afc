using System;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// The stats an attack is resolved with. An unarmed attack has the attacker's own id.
    /// </summary>
    public interface IMeleeWeapon
    {
        EntityId Id { get; }
        float BaseMaximumRange { get; }
        int BaseMaximumDamage { get; }
        TimeSpan BaseAttackCooldown { get; }
    }
}
