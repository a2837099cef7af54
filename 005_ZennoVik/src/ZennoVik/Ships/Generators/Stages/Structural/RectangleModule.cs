/*
 * Fills a rectangle of the module's part and reports a new build point at the middle of each
 * allowed side. Width and height are drawn from the configured ranges, and the rectangle is placed
 * relative to the incoming build point. Commands are yielded lazily, so outBuildPoints is filled
 * only once the caller has enumerated every command.
 */
namespace ZennoVik.Ships.Generators.Stages.Structural {
	using Halfling.Developer.Editing;
	using Halfling.Geometry;
	using Halfling.Serialization;
	using ZennoVik.Ships.Parts;
	using System;
	using System.Collections.Generic;
	using H = Halfling;
	using HD = Halfling.Developer;
	using HS = Halfling.Serialization;
	// RectangleModule
	internal class RectangleModule : StructureModule {
		#region Fields
		[SerialOptional]
		[Editable]
		[Ranged(1f, 40f, HasSlider = true, SliderInterval = 1f)]
		public int MinWidth = 1;

		[SerialOptional]
		[Editable]
		[Ranged(1f, 40f, HasSlider = true, SliderInterval = 1f)]
		public int MaxWidth = 1;

		[SerialOptional]
		[Editable]
		[Ranged(1f, 40f, HasSlider = true, SliderInterval = 1f)]
		public int MinHeight = 1;

		[SerialOptional]
		[Editable]
		[Ranged(1f, 40f, HasSlider = true, SliderInterval = 1f)]
		public int MaxHeight = 1;
		#endregion Fields
		#region Methods
		public override IEnumerable<GeneratorCommand> GenerateStructure(Ship ship, BuildPoint buildPoint, List<BuildPoint> outBuildPoints,
				H.Random.Rand rand) {
			int width = rand.SafeRange(MinWidth, MaxWidth),
				height = rand.SafeRange(MinHeight, MaxHeight);
			var squareArea = GetModuleRect(new IntVector2D(width, height), buildPoint);

			// Right and Bottom act as exclusive bounds here, unlike the inclusive box in the
			// circle module. For example, Left 4 with Right 7 fills x 4, 5 and 6.
			for (int y = squareArea.Top; y < squareArea.Bottom; ++y) {
				for (int x = squareArea.Left; x < squareArea.Right; ++x) {
					yield return AddPart(Part, new IntVector2D(x, y), 0, noError: true, replaceExisting: false, autoDoors: true);
				}
			}

			// All the new build points
			if (buildPoint.Direction != BuildPointDirection.Right) {
				// Exits face every side except the one opposite the incoming direction, so growth
				// never turns straight back into the module it came from.
				outBuildPoints.Add(new BuildPoint(squareArea.Left, squareArea.IntCenter.Y, BuildPointDirection.Left));
			}
			if (buildPoint.Direction != BuildPointDirection.Left) {
				// Subtracting one puts the Right and Down points on the last filled column or row
				// instead of one cell past the rectangle.
				outBuildPoints.Add(new BuildPoint(squareArea.Right - 1, squareArea.IntCenter.Y, BuildPointDirection.Right));
			}
			if (buildPoint.Direction != BuildPointDirection.Down) {
				outBuildPoints.Add(new BuildPoint(squareArea.IntCenter.X, squareArea.Top, BuildPointDirection.Up));
			}
			if (buildPoint.Direction != BuildPointDirection.Up) {
				outBuildPoints.Add(new BuildPoint(squareArea.IntCenter.X, squareArea.Bottom - 1, BuildPointDirection.Down));
			}
		}
		#endregion Methods
	} // RectangleModule
} // ZennoVik.Ships.Generators.Stages.Structural
