/*
 * Moves a unit toward a point at its own speed scaled by the current tile's walk speed, reports
 * how much of the given time the move used, and stores that speed for serialization.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
	public class UnitMovement : UnitBehavior
	{
		private float moveSpeed = 0.5f;

		/// <summary>
		/// The attribute is metadata only; the setter stores any value, and MoveTowards refuses to
		/// move when the speed is zero or less.
		/// </summary>
		[Range(0d, double.PositiveInfinity, ErrorMessage = "Movement speed must be greater than or equal to zero.")]
		public float MoveSpeed
		{
			get => moveSpeed;
			set
			{
				moveSpeed = value;
			}
		}

		public TimeSpan MoveTowards(Vector3 targetPosition, TimeSpan elapsed)
		{
			// Each failed precondition returns zero, meaning no time was spent moving.
			if (moveSpeed <= 0)
			{
				Debug.Log("Unit can not move without move speed", DebugMessageType.Warning);
				return TimeSpan.Zero;
			}
			if (Unit.Tile == null)
			{
				Debug.Log("Unit can not move without a tile", DebugMessageType.Warning);
				return TimeSpan.Zero;
			}
			if (!Unit.Tile.TileType.Walkable)
			{
				Debug.Log("Unit can not move, tile type not walkable", DebugMessageType.Warning);
				return TimeSpan.Zero;
			}
			float walkSpeed = Unit.Tile.TileType.WalkSpeed;
			// Distance per call is speed × seconds × walk speed: speed 0.5 on a tile with walk
			// speed 2 over 3 seconds allows 3 units.
			float moveAmount = moveSpeed * (float)elapsed.TotalSeconds * walkSpeed;
			// When Approach lands on the target, only the time actually used is returned: 1.5
			// units at 1 unit per second gives 1.5 of the 3 seconds.
			Vector3 fromPosition = Unit.Position;
			Vector3 toPosition = Vector3.Approach(fromPosition, targetPosition, moveAmount);
			Unit.Position = toPosition;

			// not at target
			if (toPosition != targetPosition)
				return elapsed;

			// hit target early, return how long it took
			return TimeSpan.FromSeconds(Vector3.Distance(fromPosition, toPosition) / (moveSpeed * walkSpeed));
		}

		public bool IsTileAccessible(GridTile tile)
		{
			// A tile without a type counts as inaccessible.
			if (!(tile.TileType is { Walkable: true }))
				return false;
			return true;
		}

		public override void Serialize(BinaryWriter writer, SerializationContext ctx)
		{
			writer.Write(moveSpeed);
		}

		public override void Deserialize(BinaryReader reader, SerializationContext ctx)
		{
			moveSpeed = reader.ReadSingle();
		}
	}
}
