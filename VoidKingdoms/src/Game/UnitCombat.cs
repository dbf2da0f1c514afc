/*
 * Resolves one melee attack between two units and carries the outcome as a game event.
 * AttackResult.Calculate picks the attacker's best weapon and the target's best armor, rolls
 * damage, applies it to the target's health and records the stage that ended the attack.
 * PerformAttack then charges the weapon's cooldown, logs the message and queues the event in the
 * worlds involved. On clients the event is rebuilt from ids against the client's world, and it is
 * shown only to observers that ghost either unit.
 */
using System;
using System.Linq;
using System.IO;

using MagnaliumEngine;
using MagnaliumEngine.Data;

using VoidKingdoms.Net;
using VoidKingdoms.Net.Client;
using VoidKingdoms.Net.Events;
using VoidKingdoms.Net.Server;

namespace VoidKingdoms.Game
{
	public class AttackResult : GameEvent
	{
		private static readonly Random rng = new Random();

		public Unit Attacker { get; private set; }
		public IMeleeWeapon Weapon { get; private set; }

		public Unit Target { get; private set; }
		public IArmor Armor { get; private set; }

		public AttackResultType Type { get; private set; }

		public float Distance { get; private set; }
		public int AttackValue { get; private set; }
		public int ArmorValue { get; private set; }
		public int DamageValue { get; private set; }

		public bool IsHit => Type == AttackResultType.Hit || Type == AttackResultType.Killed;
		public bool IsMiss => Type == AttackResultType.Missed || Type == AttackResultType.OutOfRange;
		public bool IsOutOfRange => Type == AttackResultType.OutOfRange;
		public bool IsBlocked => Type == AttackResultType.Blocked;
		public bool IsKill => Type == AttackResultType.Killed;

		public static AttackResult Calculate(Unit attacker, Unit target)
		{
			AttackResult result = new AttackResult();
			result.CalculateResult(attacker, target);
			return result;
		}

		/// <summary>
		/// Stages run in order and stop at the first outcome, so properties belonging to later
		/// stages keep their defaults; in the CannotAttack case even Target stays null.
		/// </summary>
		private void CalculateResult(Unit attacker, Unit target)
		{
			Attacker = attacker;
			Weapon = attacker.GetBestMeleeWeapon();
			if (Weapon == null)
			{
				Type = AttackResultType.CannotAttack;
				return;
			}

			Target = target;
			Distance = Vector3.Distance(Attacker.Position, Target.Position);
			if (Distance > Weapon.BaseMaximumRange)
			{
				Type = AttackResultType.OutOfRange;
				return;
			}

			// Random.Next excludes its upper bound, so the roll is uniform over 0 to
			// BaseMaximumDamage inclusive; with a maximum of 4, a roll of 0 (one chance in five)
			// is a miss.
			AttackValue = rng.Next(0, Weapon.BaseMaximumDamage + 1);
			if (AttackValue == 0)
			{
				Type = AttackResultType.Missed;
				return;
			}

			Armor = target.GetBestArmor();

			ArmorValue = Armor?.BaseArmor ?? 0;
			// Armor subtracts flatly: a roll of 5 against armor 2 deals 3, while a roll of 3
			// against armor 3 gives 0 and counts as blocked.
			DamageValue = AttackValue - ArmorValue;
			if (DamageValue < 1)
			{
				Type = AttackResultType.Blocked;
				return;
			}

			// The target's health is reduced here, so Calculate changes game state rather than
			// only reporting it.
			if (DamageValue > 0)
				Target.Health.ApplyDamage(DamageValue);

			if (!Target.IsAlive)
				Type = AttackResultType.Killed;
			else
				Type = AttackResultType.Hit;
		}

		public override string ToString()
		{
			if (Attacker == null || Target == null)
				return base.ToString();
			Sex? attackerSex = Attacker.Character?.Sex;
			Sex? targetSex = Target.Character?.Sex;
			// Later checks overwrite this default hit message; the %s and %o tokens are pronoun
			// placeholders filled by Pronouns.FormatPronouns from the attacker's and target's sex.
			string message = string.Format("{0} attacks {1} for {2} damage.", Attacker, Target, DamageValue);
			if (IsOutOfRange)
				message = string.Format("{0} tries to attack {1}, but %s is out of range at {2:0.0}m.", Attacker, Target, Distance);
			if (IsMiss && !IsOutOfRange)
				message = string.Format("{0} tries to attack {1}, but %s misses.", Attacker, Target);
			if (IsBlocked)
				message = string.Format("{0} tries to attack {1}, but {2} blocks the damage.", Attacker, Target, Pronouns.Get3rdPersonSingularSubject(targetSex, false));
			if (IsKill)
				message = string.Format("{0} attacks {1} for {2} damage, killing %o.", Attacker, Target, DamageValue);
			return Pronouns.FormatPronouns(message, attackerSex, targetSex);
		}

		/// <summary>
		/// Shown only to a client whose observer currently ghosts the attacker or the target.
		/// </summary>
		public override bool IsVisible(IGameClient client)
		{
			if (Attacker == null || Target == null)
				return false;
			var observer = client.Observer;
			if (observer == null)
				return false;
			if (observer.GhostedObjects.Contains(Attacker) || observer.GhostedObjects.Contains(Target))
				return true;
			return false;
		}

		/// <summary>
		/// Weapon and armor ids are each preceded by a presence flag and the result type is written
		/// as one byte; Deserialize reads the fields in exactly this order.
		/// </summary>
		public override void Serialize(BinaryWriter writer, SerializationContext ctx)
		{
			if (Attacker == null || Target == null)
				throw new InvalidOperationException("Cannot serialize AttackResult without an attacker or target");

			// attacker
			Attacker.Id.Serialize(writer);
			writer.Write(Weapon != null);
			Weapon?.Id.Serialize(writer);

			// target
			Target.Id.Serialize(writer);
			writer.Write(Armor != null);
			Armor?.Id.Serialize(writer);

			writer.Write((byte)Type);
			writer.Write(Distance);
			writer.Write(AttackValue);
			writer.Write(ArmorValue);
			writer.Write(DamageValue);
		}

		public override void Deserialize(BinaryReader reader, SerializationContext ctx)
		{
			// Ids can only be resolved inside a client that has a world.
			var client = Client ?? throw new InvalidOperationException("Cannot deserialize AttackResult outside of a world client");
			var world = client.World ?? throw new InvalidOperationException("Cannot deserialize AttackResult outside of a world");

			// attacker
			EntityId attackerId = EntityId.Deserialize(reader);
			var weaponId = reader.ReadBoolean() ? EntityId.Deserialize(reader) : (EntityId?)null;

			// target
			var targetId = EntityId.Deserialize(reader);
			var armorId = reader.ReadBoolean() ? EntityId.Deserialize(reader) : (EntityId?)null;

			this.Attacker = world.UnitManager.GetUnit(attackerId);
			if (weaponId != null)
				Weapon = weaponId.Value == attackerId ? Attacker?.UnarmedAttack : Attacker?.Inventory.GetItem(weaponId.Value)?.GetComponent<MeleeWeaponItem>();

			this.Target = world.UnitManager.GetUnit(targetId);
			if (armorId != null)
				this.Armor = Target?.Inventory.GetItem(armorId.Value)?.GetComponent<Armor>();

			Type = (AttackResultType)reader.ReadByte();
			Distance = reader.ReadSingle();
			AttackValue = reader.ReadInt32();
			ArmorValue = reader.ReadInt32();
			DamageValue = reader.ReadInt32();
		}
	}

	public static class UnitCombat
	{
		public static void PerformAttack(this Unit attacker, Unit target)
		{
			AttackResult result = AttackResult.Calculate(attacker, target);
			// Each attack with a weapon adds that weapon's cooldown to the attacker's action
			// cooldown.
			if (result.Weapon != null)
				attacker.Actions.CooldownTime += result.Weapon.BaseAttackCooldown;
			Debug.LogGame(result.ToString());

			// Queued in the attacker's world, and also in the target's when they differ, so
			// neither world receives it twice.
			attacker.World?.AddEvent(result);
			if (target.World != attacker.World)
				target.World?.AddEvent(result);
		}

		public static IMeleeWeapon GetBestMeleeWeapon(this Unit attacker)
		{
			var meleeWeapons = attacker.Inventory.GetItems(i => i.GetComponent<MeleeWeaponItem>() != null).Select(i => i.GetRequiredComponent<MeleeWeaponItem>());
			// Ranks weapons by their type's MaximumDamage, counting weapons without type data as
			// 1; ties keep inventory order because LINQ ordering is stable. With no weapon item
			// the unit's unarmed attack is used.
			var bestWeapon = meleeWeapons.OrderByDescending(a => a.TypeData?.MaximumDamage ?? 1).FirstOrDefault();
			if (bestWeapon != null)
				return bestWeapon;
			return attacker.UnarmedAttack;
		}

		public static IArmor GetBestArmor(this Unit target)
		{
			var armor = target.Inventory.GetItems(i => i.GetComponent<Armor>() != null).Select(i => i.GetRequiredComponent<Armor>());
			// Armor without type data ranks -1, below any typed armor; the result is null when the
			// target carries none, which Calculate treats as armor 0.
			return armor.OrderByDescending(a => a.TypeData?.ArmorValue ?? -1).FirstOrDefault();
		}
	}
}
