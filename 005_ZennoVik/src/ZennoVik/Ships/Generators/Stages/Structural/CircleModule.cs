/*
 * Builds a roughly circular patch of the module's part and reports new build points on its edges.
 * Each call draws one radius between MinRadius and MaxRadius. The centre is placed relative to the
 * incoming build point as if the module filled a square twice the floored radius wide. Commands
 * are yielded lazily, so outBuildPoints grows only after the caller enumerates the whole sequence.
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
	// CircleModule
	internal class CircleModule : StructureModule {
		#region Fields
		[SerialOptional]
		[Editable]
		[Ranged(1f, 20f, HasSlider = true, SliderInterval = 1f)]
		public float MinRadius = 1;

		[SerialOptional]
		[Editable]
		[Ranged(1f, 20f, HasSlider = true, SliderInterval = 1f)]
		public float MaxRadius = 1;
		#endregion Fields
		#region Methods
		public override IEnumerable<GeneratorCommand> GenerateStructure(Ship ship, BuildPoint buildPoint, List<BuildPoint> outBuildPoints,
				H.Random.Rand rand) {
			float radius = rand.Single(MinRadius, MaxRadius);
			int iradius = (int)Math.Floor(radius);
			var center = GetModuleCenter(new IntVector2D(iradius * 2, iradius * 2), buildPoint);

			// Generate the placement for the circle
			var squareArea = new IntRect();
			// Bounding box of cells whose integer coordinates can lie within the radius, with
			// inclusive edges. For example, a centre x of 5 and a radius of 2.5 gives Left 3 and
			// Right 7.
			squareArea.Left = (int)Math.Ceiling(center.X - radius);
			squareArea.Right = (int)Math.Floor(center.X + radius);
			squareArea.Top = (int)Math.Ceiling(center.Y - radius);
			squareArea.Bottom = (int)Math.Floor(center.Y + radius);

			// Add the circle
			for (int y = squareArea.Top; y <= squareArea.Bottom; ++y) {
				for (int x = squareArea.Left; x <= squareArea.Right; ++x) {
					var tempPos = new Vector2D(x, y);
					// Comparing squared distances avoids a square root, and cells exactly on the
					// radius are included.
					if (tempPos.DistanceSquaredTo(center) <= radius * radius) {
						yield return AddPart(Part, new IntVector2D(x, y), 0, noError: true, replaceExisting: false, autoDoors: true);
					}
				}
			}

			// All the new build points
			if (buildPoint.Direction != BuildPointDirection.Right) {
				// No exit is emitted back toward the side the build came from; for example, a
				// build heading Right gets no Left point. Each point sits on the bounding-box edge
				// in line with the centre.
				outBuildPoints.Add(new BuildPoint(squareArea.Left, center.Y, BuildPointDirection.Left));
			}
			if (buildPoint.Direction != BuildPointDirection.Left) {
				outBuildPoints.Add(new BuildPoint(squareArea.Right, center.Y, BuildPointDirection.Right));
			}
			if (buildPoint.Direction != BuildPointDirection.Down) {
				outBuildPoints.Add(new BuildPoint(center.X, squareArea.Top, BuildPointDirection.Up));
			}
			if (buildPoint.Direction != BuildPointDirection.Up) {
				outBuildPoints.Add(new BuildPoint(center.X, squareArea.Bottom, BuildPointDirection.Down));
			}
		}
		#endregion Methods
	} // CircleModule
} // ZennoVik.Ships.Generators.Stages.Structural
