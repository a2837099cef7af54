namespace ZennoVik.Ships.Generators.Stages.Structural {
	using Halfling.Developer.Editing;
	using Halfling.Geometry;
	using Halfling.Serialization;
	using Halfling.Random;
	using ZennoVik.Ships.Parts;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using H = Halfling;
	using HD = Halfling.Developer;
	using HS = Halfling.Serialization;
	/// <summary>
	/// The base class for modules that the StructureStage can randomly use.
	/// </summary>
	[ReflectiveSerializable(Explicit = true), SerialBaseType("Type")]
	[ReflectiveEditable(Explicit = true), EditorInstantiateSubclasses]
	internal abstract class StructureModule {
		#region Fields
		[SerialOptional]
		[Editable]
		[Ranged(1f, 100f, HasSlider = true, SliderInterval = 1f)]
		public float RandomWeight = 1;

		[SerialOptional]
		[Editable]
		public AllowedBuildPointDirections AllowedFromDirections = AllowedBuildPointDirections.All;

		[SerialOptional]
		[Editable]
		public PartRules Part = ShipRules.Player.DefaultPart;
		#endregion Fields
		#region Methods
		/// <summary>
		/// Called to generate the module at the given build point.
		/// </summary>
		public abstract IEnumerable<GeneratorCommand> GenerateStructure(Ship ship, BuildPoint buildPoint, List<BuildPoint> outBuildPoints,
				H.Random.Rand rand);

		/// <summary>
		/// Convenience method to check if the module allows being build off of from a given direction.
		/// </summary>
		public bool AllowsFromDirection(BuildPointDirection fromDir) {
			switch (fromDir) {
				case BuildPointDirection.Center: return (AllowedFromDirections & AllowedBuildPointDirections.Center) != 0;
				case BuildPointDirection.Left: return (AllowedFromDirections & AllowedBuildPointDirections.Left) != 0;
				case BuildPointDirection.Right: return (AllowedFromDirections & AllowedBuildPointDirections.Right) != 0;
				case BuildPointDirection.Up: return (AllowedFromDirections & AllowedBuildPointDirections.Up) != 0;
				case BuildPointDirection.Down: return (AllowedFromDirections & AllowedBuildPointDirections.Down) != 0;
				default: throw new NotSupportedException(string.Format("Unknown BuildPointDirection '{0}'.", fromDir));
			}
		}
		public static IEnumerable<Type> GetAllStructureModuleTypes() {
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (var type in asm.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(StructureModule))))
					yield return type;
		}
		#endregion Methods
		#region Helper Methods
		public override string ToString() {
			return GetType().Name;
		}
		/// <summary>
		/// Helper method to retrieve the real center of a module on a given grid.
		/// </summary>
		protected IntVector2D GetModuleCenter(IntVector2D size, BuildPoint bp) {
			switch (bp.Direction) {
				case BuildPointDirection.Center: return bp.Location;
				case BuildPointDirection.Left: return bp.Location - new IntVector2D((size.X - 1) / 2, 0);
				case BuildPointDirection.Right: return bp.Location + new IntVector2D((size.X - 1) / 2, 0);
				case BuildPointDirection.Up: return bp.Location - new IntVector2D(0, (size.Y - 1) / 2);
				case BuildPointDirection.Down: return bp.Location + new IntVector2D(0, (size.Y - 1) / 2);
				default: throw new NotSupportedException(string.Format("Unknown BuildPointDirection '{0}'.", bp.Direction));
			}
		}
		/// <summary>
		/// Calculates the location of a module of the given size built off of the given build point.
		/// </summary>
		/// <param name="bp">The build point from which we are building.</param>
		/// <param name="size">The size of the grid to generate on.</param>
		/// <returns>An IntRect with the location of the module.</returns>
		protected IntRect GetModuleRect(IntVector2D size, BuildPoint bp) {
			switch (bp.Direction) {
				case BuildPointDirection.Center: return new IntRect(bp.Location - (size / 2), size);
				case BuildPointDirection.Left: return new IntRect(bp.Location.X - size.X, bp.Location.Y - size.Y / 2, size.X, size.Y);
				case BuildPointDirection.Right: return new IntRect(bp.Location.X, bp.Location.Y - size.Y / 2, size.X, size.Y);
				case BuildPointDirection.Up: return new IntRect(bp.Location.X - size.X / 2, bp.Location.Y - size.Y, size.X, size.Y);
				case BuildPointDirection.Down: return new IntRect(bp.Location.X - size.X / 2, bp.Location.Y, size.X, size.Y);
				default: throw new NotSupportedException(string.Format("Unknown BuildPointDirection '{0}'.", bp.Direction));
			}
		}
		protected GeneratorCommand.AddPart AddPart(PartRules part, IntVector2D loc, int rot, bool noError = false, bool replaceExisting = false,
				bool autoDoors = true) {
			return new GeneratorCommand.AddPart(part, loc, rot, noError, replaceExisting, autoDoors);
		}
		protected GeneratorCommand.RemovePart RemovePart(Part part) {
			return new GeneratorCommand.RemovePart(part);
		}
		#endregion Helper Methods
	} // StructureModule
} // ZennoVik.Ships.Generators.Stages.Structural
