using System.Collections;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Doodads;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Crew
{
	[ReflectivePortableHashable, ReflectiveSerializable(Explicit = true)]
	class CrewRules
	{
		[ObjectSaver]
		public IObjectSaver Saver;

		/// <summary>
		/// Gets or sets the speed, in grid units per 1/60 second, that crew members walk around the ship at
		/// when there is no congestion.
		/// </summary>
		[PortableHash, Serial]
		public float BaseSpeed;

		/// <summary>
		/// Gets or sets the speed, in degrees per 1/60 second, that crew members rotate at when facing in a direction.
		/// </summary>
		[Serial, PortableHash]
		public Angle RotationSpeed;

		/// <summary>
		/// Gets or sets the radius within which crew are considered congested.
		/// </summary>
		[PortableHash, Serial]
		public float CongestedRadius;

		/// <summary>
		/// Gets or sets the distance that a crewman must be near a door to open it.
		/// </summary>
		[Serial, PortableHash]
		public float DoorOpenDistance;

		/// <summary>
		/// Gets or sets the distance that a crewman must be away from a door to close it.
		/// </summary>
		[PortableHash, Serial]
		public float DoorCloseDistance;

		/// <summary>
		/// Gets or sets the maximum number of crewmen to process per frame for paths.
		/// </summary>
		[Serial, PortableHash]
		public int MaxPathSearchesPerFrame;

		/// <summary>
		/// Gets or sets the maximum number of jobs to assign to crewmen per frame.
		/// </summary>
		[Serial, PortableHash]
		public int MaxJobAssignmentsPerFrame;

		/// <summary>
		/// Gets or sets the maximum number of iterations to process per crewman when searching for a goal cell.
		/// </summary>
		[Serial, PortableHash]
		public int MaxCrewSearchIterations;

		/// <summary>
		/// Gets or sets the amount that each frame by which a crewman walks on a cell will increase that cell's pathfinding
		/// cost for other crew.
		/// </summary>
		[Serial, PortableHash]
		public float TotalPathTrafficIncrease;

		/// <summary>
		/// Gets or sets the material used to render crew.
		/// </summary>
		[Serial]
		public IMaterial CrewAtlasMaterial;


		/// <summary>
		/// Gets or sets the sprite used to render a walking crewman.
		/// </summary>
		[Serial]
		public AtlasSprite WalkSprite;

		/// <summary>
		/// Gets or sets the sprite used to render a crewman that is carrying something.
		/// </summary>
		[Serial]
		public AtlasSprite CarrySprite;

		/// <summary>
		/// Gets or sets the sprite used to render a crewman that is operating something.
		/// </summary>
		[Serial]
		public AtlasSprite OperateSprite;

		/// <summary>
		/// Gets or sets the sprite used to render a crewman idling.
		/// </summary>
		[Serial]
		public AtlasSprite IdleSprite;

		/// <summary>
		/// Gets or sets the offset to apply to crew when rendering.
		/// </summary>
		[Serial]
		public Vector2D CrewmanSpriteOffset;


		[Serial]
		public DeadmanRules Dead;


		public ShipRules ShipRules;


		public IEnumerable<AtlasSprite> GetAtlasSprites()
		{
			yield return WalkSprite;
			yield return CarrySprite;
			yield return OperateSprite;
			yield return IdleSprite;

			foreach (AmmoRules ammo in ShipRules.Ammo)
				yield return ammo.CarriedSprite;
		}
	}
}
