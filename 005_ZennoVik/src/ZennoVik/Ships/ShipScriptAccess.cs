using System;
using System.Linq;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships
{
	/// <summary>
	/// Provides controlled access to ships from scripts.
	/// </summary>
	public class ShipScriptAccess
	{
		private readonly Ship _ship;

		internal ShipScriptAccess(Ship ship)
		{
			if (ship == null)
			{
				throw new ArgumentNullException("ship");
			}
			_ship = ship;
		}

		/// <summary>
		/// Gets the ship's name.
		/// </summary>
		public string Name
		{
			get { return _ship.Metadata.ShipName; }
		}

		/// <summary>
		/// Gets the player that controls the ship.
		/// </summary>
		public int PlayerIndex
		{
			get { return _ship.Metadata.PlayerIndex; }
		}

		/// <summary>
		/// Gets the ship's position in the world.
		/// </summary>
		public Halfling.Geometry.Vector2D Location
		{
			get { return _ship.WorldCenter; }
		}

		/// <summary>
		/// Gets the ship's rotation (in radians).
		/// </summary>
		public float Rotation
		{
			get { return (float) _ship.Rotation; }
		}

		/// <summary>
		/// Gets the ship's linear velocity.
		/// </summary>
		public Halfling.Geometry.Vector2D LinearVelocity
		{
			get { return (Halfling.Geometry.Vector2D) _ship.Physics.Body.LinearVelocity; }
		}

		/// <summary>
		/// Gets the ship's angular velocity (in radians per second).
		/// </summary>
		public float AngularVelocity
		{
			get { return _ship.Physics.Body.AngularVelocity; }
		}

		/// <summary>
		/// Gets the number of parts a ship has.
		/// </summary>
		public int Parts
		{
			get { return _ship.Parts.Count; }
		}

		public bool HasParts(string partCategory)
		{
			return _ship.Parts.HasPartsInCategory(new PartCategory(partCategory));
		}

		/// <summary>
		/// Gets the number of crew a ship has.
		/// </summary>
		public int Crew
		{
			get { return _ship.Crew.Count; }
		}

		/// <summary>
		/// Returns whether this ship is an enemy of another ship.
		/// </summary>
		public bool IsEnemiesWith(ShipScriptAccess ship)
		{
			return _ship.IsEnemiesWith(ship._ship);
		}

		/// <summary>
		/// Gets whether this ship is an enemy of the local player.
		/// </summary>
		public bool IsEnemiesWithLocalPlayer
		{
			get { return _ship.IsEnemiesWithLocalPlayer; }
		}

		/// <summary>
		/// Gets whether this ship is the local player's ship.
		/// </summary>
		public bool IsLocalPlayerShip
		{
			get { return _ship.IsLocalPlayerShip; }
		}

		/// <summary>
		/// Gets whether it is important to keep track of this ship
		/// (i.e., if a ship is significant, it warrants being shown on the minimap).
		/// </summary>
		public bool IsSignificant
		{
			get { return _ship.IsSignificant; }
		}

		/// <summary>
		/// Gets the ship's total value.
		/// </summary>
		public int Value
		{
			get { return _ship.TotalPhysicalValue; }
		}

		/// <summary>
		/// If the ship is attacking a ship, returns that ship.
		/// </summary>
		public ShipScriptAccess TargetShip
		{
			get
			{
				var cmd = _ship.Commands.CurrentCommand as AttackCommand;
				return cmd == null ? null : cmd.Target?.ScriptAccess;
			}
		}

		/// <summary>
		/// Returns whether the ship needs repairs.
		/// </summary>
		public bool NeedsRepairs
		{
			get { return _ship.NeedsRepairs; }
		}

		/// <summary>
		/// Returns whether the ship is allowed to build new parts at the moment.
		/// </summary>
		public bool ConstructionAllowed
		{
			get { return _ship.IsConstructionLegal; }
		}

		/// <summary>
		/// If this ship has any are issued commands, returns the name of that command.
		/// </summary>
		public string CommandType
		{
			get
			{
				Command cmd = _ship.Commands.CurrentCommand;
				if (cmd != null && !cmd.IsValid())
				{
					return null;
				}
				if (cmd is MoveCommand)
				{
					return "move";
				}
				if (cmd is AttackCommand)
				{
					return "attack";
				}
				return null;
			}
		}

		public bool HasBlueprintPartsInCategory(string category)
		{
			return _ship.BlueprintParts.HasPartsInCategory(new PartCategory(category));
		}
	}
}
