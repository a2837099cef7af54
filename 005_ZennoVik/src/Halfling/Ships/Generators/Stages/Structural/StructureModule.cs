/*
 * Abstract base for weighted structure building blocks. A subclass grows structure from a
 * BuildPoint, yielding GeneratorCommands and adding new build points to the supplied list. This
 * class supplies direction filtering, rect and center geometry anchored on the build point, and
 * command factories. GetAllStructureModuleTypes finds the concrete subclasses by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Developer;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages.Structural
{
	[EditorInstantiateSubclasses]
	[ExplicitEditable, ReflectiveSerializable(Explicit = true)]
	internal abstract class StructureModule
	{
		[Editable, Serial(Optional = true), Ranged(1f, 100f, 1f)]
		public float RandomWeight = 1f;

		/// <summary>
		/// Flag set consulted by AllowsFromDirection; the default admits every direction.
		/// </summary>
		[Editable, Serial(Optional = true)]
		public AllowedBuildPointDirections AllowedFromDirections = AllowedBuildPointDirections.All;

		[Editable, Serial(Optional = true)]
		public PartRules Part = ShipRules.Player.DefaultPart;

		/// <summary>
		/// Implementations yield commands for the ship and add any build points they create to
		/// outBuildPoints.
		/// </summary>
		public abstract IEnumerable<GeneratorCommand> GenerateStructure(Ship ship, BuildPoint buildPoint, List<BuildPoint> outBuildPoints, IRand rand);

		/// <summary>
		/// Maps each single BuildPointDirection to its own flag in AllowedFromDirections; a value
		/// with no matching case throws NotSupportedException instead of returning false.
		/// </summary>
		public bool AllowsFromDirection(BuildPointDirection fromDir)
		{
			switch (fromDir)
			{
				case BuildPointDirection.Center:
					return (AllowedFromDirections & AllowedBuildPointDirections.Center) != 0;
				case BuildPointDirection.Left:
					return (AllowedFromDirections & AllowedBuildPointDirections.Left) != 0;
				case BuildPointDirection.Right:
					return (AllowedFromDirections & AllowedBuildPointDirections.Right) != 0;
				case BuildPointDirection.Up:
					return (AllowedFromDirections & AllowedBuildPointDirections.Up) != 0;
				case BuildPointDirection.Down:
					return (AllowedFromDirections & AllowedBuildPointDirections.Down) != 0;
				default:
					throw new NotSupportedException("Unknown BuildPointDirection '" + fromDir + "'.");
			}
		}

		/// <summary>
		/// Runs lazily, so assemblies are read only when the result is enumerated; it yields every
		/// non-abstract type that derives from StructureModule directly or indirectly.
		/// </summary>
		public static IEnumerable<Type> GetAllStructureModuleTypes()
		{
			var asms = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var asm in asms)
			{
				foreach (var type in asm.GetTypes().Where(
							t => !t.IsAbstract
							&& t.IsSubclassOf(typeof(StructureModule))))
				{
					yield return type;
				}
			}
		}

		/// <summary>
		/// Moves the build point toward its direction by (size - 1) / 2 along that axis; e.g. width
		/// 5 facing Left shifts X by 2, and width 4 by 1. Center returns the point unchanged.
		/// </summary>
		protected IntVector2D GetModuleCenter(IntVector2D size, BuildPoint bp)
		{
			switch (bp.Direction)
			{
				case BuildPointDirection.Center: return bp.Location;
				case BuildPointDirection.Left: return bp.Location - new IntVector2D((size.X - 1) / 2, 0);
				case BuildPointDirection.Right: return bp.Location + new IntVector2D((size.X - 1) / 2, 0);
				case BuildPointDirection.Up: return bp.Location - new IntVector2D(0, (size.Y - 1) / 2);
				case BuildPointDirection.Down: return bp.Location + new IntVector2D(0, (size.Y - 1) / 2);
				default:
					throw new NotSupportedException("Unknown BuildPointDirection '" + bp.Direction + "'.");
			}
		}

		/// <summary>
		/// Center places the rect's middle on the build point. Each other direction puts the rect
		/// wholly on that side, starting at the point for Right and Down and ending at it for Left
		/// and Up, centered on the other axis. E.g. size 5x3 centered at (10,10) gives origin
		/// (8,9).
		/// </summary>
		protected IntRect GetModuleRect(IntVector2D size, BuildPoint bp)
		{
			switch (bp.Direction)
			{
				case BuildPointDirection.Center:
					return new IntRect(bp.Location - size / 2, size);

				case BuildPointDirection.Left:
					return new IntRect(bp.Location.X - size.X, bp.Location.Y - (size.Y / 2), size.X, size.Y);

				case BuildPointDirection.Right:
					return new IntRect(bp.Location.X, bp.Location.Y - (size.Y / 2), size.X, size.Y);

				case BuildPointDirection.Up:
					return new IntRect(bp.Location.X - (size.X / 2), bp.Location.Y - size.Y, size.X, size.Y);

				case BuildPointDirection.Down:
					return new IntRect(bp.Location.X - (size.X / 2), bp.Location.Y, size.X, size.Y);

				default:
					throw new NotSupportedException("Unknown BuildPointDirection '" + bp.Direction + "'.");
			}
		}

		/// <summary>
		/// Only builds the command; by default noError and replaceExisting are off and autoDoors is
		/// on.
		/// </summary>
		protected GeneratorCommand.AddPart AddPart(PartRules part, IntVector2D loc, int rot, bool noError = false, bool replaceExisting = false, bool autoDoors = true)
		{
			return new GeneratorCommand.AddPart(part, loc, rot, noError, replaceExisting, autoDoors);
		}

		protected GeneratorCommand.RemovePart RemovePart(Part part)
		{
			return new GeneratorCommand.RemovePart(part);
		}
	}
}
