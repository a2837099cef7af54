/*
 * Keeps a ship's Farseer physics body in step with the grid cells its parts occupy, so that
 * collisions can be mapped back to parts. Part add and remove events queue cells into a pending
 * set, or tear down the rectangle fixture covering a removed cell and requeue its other cells.
 * Each Update first destroys custom circle colliders queued for removal, then merges pending cells
 * of equal density into rectangles of at most 10 by 10 cells and attaches one fixture per
 * rectangle. Each fixture gets an info object, stored both as its UserData and in a spatial tree,
 * which resolves contacts and shape queries back to parts. Mass data and the body's local center
 * are recomputed after fixtures change, and body state is written to and read from the serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FPMVector2 = Microsoft.Xna.Framework.Vector2;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Graphics;
using Halfling.Navigation;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Tools.Tasking;
using ZennoVik.Ships.Parts;
using Halfling;
using Halfling.Scene;
using Halfling.Scene.Dim2.Gadgets;
using Halfling.Threading.Synchronization;
using Category = FarseerPhysics.Dynamics.Category;

namespace ZennoVik.Ships
{
	internal class ShipPhysics : ShipComponent
	{
		/// <summary>
		/// Cap on a cell rectangle's size, in cells. Growth along an axis stops once it is reached,
		/// and CombineWithExistingFixture will not merge into a neighbour already at the cap.
		/// </summary>
		private const int MAX_FIXTURE_WIDTH = 10;
		private const int MAX_FIXTURE_HEIGHT = 10;

		/// <summary>
		/// Set when fixtures are attached or a custom collider is added. It makes the end of
		/// ProcessUpdatedParts recompute mass data and the local center once per batch instead of
		/// once per fixture.
		/// </summary>
		private bool _updatedFixtures;

		[Editable]
		public Body Body { get { return PhysicsWrapper.Body; } }
		[Editable]
		public ShipRules Rules { get { return Ship.Rules; } }
		[Editable]
		public PhysicsWrapper PhysicsWrapper { get; private set; }
		[Editable]
		public PhysicsNetworker PhysicsNetworker { get; private set; }

		/// <summary>
		/// Maps every cell covered by an attached rectangle fixture to that fixture's info. Several
		/// cells share one info, and Dictionary.Add throws if a cell would be mapped twice.
		/// </summary>
		private readonly Dictionary<IntVector2D, CellsFixtureInfo> _fixturesByCell = new Dictionary<IntVector2D, CellsFixtureInfo>();
		/// <summary>
		/// Custom circle colliders keyed by the caller's object. Removal from here happens at once,
		/// while fixture destruction waits for ForceUpdateFixtures.
		/// </summary>
		private readonly Dictionary<object, CustomFixtureInfo> _customFixtures = new Dictionary<object, CustomFixtureInfo>();
		private readonly List<CustomFixtureInfo> _customFixturesToRemove = new List<CustomFixtureInfo>();
		/// <summary>
		/// Spatial index over all fixture infos in ship-local coordinates. Entries must be removed
		/// by their TreeKey whenever a fixture is destroyed.
		/// </summary>
		private readonly GeoTree<FixtureInfo, IBounded2DShape> _fixtureTree = new GeoTree<FixtureInfo, IBounded2DShape>();
		/// <summary>
		/// Cells waiting for a fixture, with their part's density. Growth in ProcessUpdatedParts
		/// only absorbs cells of the same density.
		/// </summary>
		private readonly Dictionary<IntVector2D, float> _newCells = new Dictionary<IntVector2D, float>();

		public ShipPhysics(Ship ship)
			: base(false)
		{
			UpdateBucket = -3;

			// The body is built lazily by the wrapper from this factory. Setting UserData to the
			// ship lets contact code identify which ship a body belongs to.
			PhysicsWrapper = new PhysicsWrapper(() => new Body(RootNode.PhysicsWorld)
			{
				IsStatic = false,
				LinearDamping = Ship.Rules.LinearDamping,
				AngularDamping = Ship.Rules.AngularDamping,
				UserData = Ship,
				CollisionCategories = Category.Cat1
			})
			{
				Interpolate = true,
				FixedUpdateBucket = 0,
				MaxAbsLinearVelocity = ship.Rules.MaxAbsLinearVelocity,
				MaxAbsAngularVelocity = ship.Rules.MaxAbsAngularVelocity,
			};
			ship.Components.Add(PhysicsWrapper);
			// These handlers replay every current part, so cell fixtures are rebuilt on a freshly
			// created body and cleared before it is destroyed.
			PhysicsWrapper.CreatedBody += OnCreatedBody;
			PhysicsWrapper.DestroyingBody += OnDestroyingBody;

			PhysicsNetworker = new PhysicsNetworker(PhysicsWrapper, (int)ship.OwnerID)
			{
				FixedUpdateBucket = -1
			};
			ship.Components.Add(PhysicsNetworker);

			ship.Parts.PartAdded += OnPartAdded;
			ship.Parts.PartRemoved += OnPartRemoved;
		}

		/// <summary>
		/// Greedy rectangle packing. It takes whichever entry First returns, then on each pass
		/// tries to push each still-growing side out by one, only if the whole adjacent column or
		/// row is pending with the same density. Example: pending (0,0), (1,0) and (2,0) at density
		/// 1, starting at (0,0). Left, up and down fail at once, and right succeeds twice, so the
		/// rectangle is 3 by 1. The outer loop runs until no cells are pending.
		/// </summary>
		public void ProcessUpdatedParts()
		{
			while (_newCells.Count > 0)
			{
				var newCell = _newCells.First();
				IntVector2D cell = newCell.Key;
				float density = newCell.Value;
				var fixtureRect = new IntRect(cell.X, cell.Y, 1, 1);
				bool growLeft = true;
				bool growUp = true;
				bool growRight = true;
				bool growDown = true;
				while (growLeft || growUp || growRight || growDown)
				{
					if (growLeft)
					{
						for (Int32 y = fixtureRect.Top; y < fixtureRect.Bottom; y++)
						{
							// Dictionary's KeyValuePair Contains matches both key and value, so a
							// neighbour with a different density blocks growth.
							if (!_newCells.Contains(new KeyValuePair<IntVector2D, float>(new IntVector2D(fixtureRect.X - 1, y), density)))
							{
								growLeft = false;
								break;
							}
						}
						if (growLeft)
						{
							fixtureRect.Left -= 1;
							if (fixtureRect.Width >= MAX_FIXTURE_WIDTH)
							{
								growLeft = false;
								growRight = false;
							}
						}
					}
					if (growUp)
					{
						for (Int32 x = fixtureRect.Left; x < fixtureRect.Right; x++)
						{
							if (!_newCells.Contains(new KeyValuePair<IntVector2D, float>(new IntVector2D(x, fixtureRect.Y - 1), density)))
							{
								growUp = false;
								break;
							}
						}
						if (growUp)
						{
							fixtureRect.Top -= 1;
							if (fixtureRect.Height >= MAX_FIXTURE_HEIGHT)
							{
								growUp = false;
								growDown = false;
							}
						}
					}
					if (growRight)
					{
						for (Int32 y = fixtureRect.Top; y < fixtureRect.Bottom; y++)
						{
							if (!_newCells.Contains(new KeyValuePair<IntVector2D, float>(new IntVector2D(fixtureRect.Right, y), density)))
							{
								growRight = false;
								break;
							}
						}
						if (growRight)
						{
							fixtureRect.Right += 1;
							if (fixtureRect.Width >= MAX_FIXTURE_WIDTH)
							{
								growLeft = false;
								growRight = false;
							}
						}
					}
					if (growDown)
					{
						for (Int32 x = fixtureRect.Left; x < fixtureRect.Right; x++)
						{
							if (!_newCells.Contains(new KeyValuePair<IntVector2D, float>(new IntVector2D(x, fixtureRect.Bottom), density)))
							{
								growDown = false;
								break;
							}
						}
						if (growDown)
						{
							fixtureRect.Bottom += 1;
							if (fixtureRect.Height >= MAX_FIXTURE_HEIGHT)
							{
								growUp = false;
								growDown = false;
							}
						}
					}
				}

				// On a successful merge the neighbour's cells are requeued and the current cells
				// stay pending, so a later pass regrows one larger rectangle covering both.
				if (!CombineWithExistingFixture(fixtureRect, density))
				{
					// Width and height are in cell units, centred on the rectangle in body-local
					// coordinates.
					Fixture fixture = FixtureFactory.AttachRectangle(fixtureRect.Width, fixtureRect.Height, density, fixtureRect.Center, Body);
					var info = new CellsFixtureInfo(fixtureRect, density, fixture);
					fixture.UserData = info;
					info.TreeKey = _fixtureTree.AddGetKey(info, fixtureRect, GeoIntent.MissileCollisions);
					// Removing the covered cells from the pending set is what lets the outer loop
					// finish.
					foreach (IntVector2D fRectCell in fixtureRect)
					{
						_newCells.Remove(fRectCell);
						_fixturesByCell.Add(fRectCell, info);
					}
				}
				_updatedFixtures = true;
			}

			if (_updatedFixtures)
			{
				// ResetMassData derives mass from fixture densities. The local center is then
				// overridden with the parts' own center.
				Body.ResetMassData();
				Body.LocalCenter = Ship.Parts.LocalCenter;
				_updatedFixtures = false;
			}
		}

		/// <summary>
		/// Debug view that outlines each cell fixture in magenta in the ship's local space. The
		/// renderer's previous world transform is put back afterwards.
		/// </summary>
		public void DrawFixtureRects()
		{
			Matrix oldWorld = App.Renderer.WorldTransform;
			App.Renderer.WorldTransform = Node.WorldTransform;
			App.Renderer.SetToMaterial((IMaterial)null);
			foreach (CellsFixtureInfo fixture in _fixturesByCell.Values)
			{
				Rect fixtureRect = fixture.Rect;
				Seg seg = new Seg(fixtureRect.LeftSegment, Color.Magenta);
				App.Renderer.Draw(ref seg);
				seg.SetPosition(fixtureRect.TopSegment);
				App.Renderer.Draw(ref seg);
				seg.SetPosition(fixtureRect.RightSegment);
				App.Renderer.Draw(ref seg);
				seg.SetPosition(fixtureRect.BottomSegment);
				App.Renderer.Draw(ref seg);
			}
			App.Renderer.WorldTransform = oldWorld;
		}

		/// <summary>
		/// The shape is moved into ship-local space because the fixture tree stores local
		/// rectangles and circles.
		/// </summary>
		public bool IntersectsWithWorldShape(IShape worldShape)
		{
			if (worldShape == null)
				throw new ArgumentNullException("worldShape");

			IShape localShape = Ship.TransformShapeFromWorld(worldShape);
			return _fixtureTree.FindIntersectsWith(localShape, uint.MaxValue).Any();
		}

		/// <summary>
		/// Uses whichever contact fixture is on this body. Each manifold point is moved into ship
		/// space and handed to the fixture's info. The first part still attached to a ship is
		/// returned, and the result is null if the fixture carries no FixtureInfo or no point
		/// yields a part.
		/// </summary>
		public Part GetContactPart(Contact contact)
		{
			if (contact == null)
				throw new ArgumentNullException("contact");

			var fInfo = contact.FixtureA.Body == Body ? contact.FixtureA.UserData as FixtureInfo : contact.FixtureB.UserData as FixtureInfo;
			if (fInfo == null) return null;
			FixedArray2<FPMVector2> worldPoints;
			FPMVector2 normal;
			contact.GetWorldManifold(out normal, out worldPoints);
			for (Int32 i = 0; i < contact.Manifold.PointCount; i++)
			{
				Vector2D worldPoint = (Vector2D)worldPoints[i];
				Vector2D localPoint = Ship.TransformPointFromWorld(worldPoint);
				Part part = fInfo.GetContactPart(localPoint, Ship);
				if (part != null && part.Ship != null)
					return part;
			}
			return null;
		}

		/// <summary>
		/// Unlike cells, the circle is attached immediately and flags a mass reset. A duplicate key
		/// throws from Dictionary.Add after the fixture is already attached.
		/// </summary>
		public void AddCustomCollider(object key, Circle circle, float density, Part part)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (part == null)
				throw new ArgumentNullException("part");

			var fix = FixtureFactory.AttachCircle(circle.Radius, density, Body, circle.Center);
			var info = new CustomFixtureInfo(part, fix);
			fix.UserData = info;
			info.TreeKey = _fixtureTree.AddGetKey(info, circle, GeoIntent.MissileCollisions);
			_customFixtures.Add(key, info);
			_updatedFixtures = true;
		}

		/// <summary>
		/// Destruction is deferred to ForceUpdateFixtures, and a key that is not present throws
		/// from the indexer.
		/// </summary>
		public void RemoveCustomCollider(object key)
		{
			if (key == null)
				throw new ArgumentNullException("key");

			var info = _customFixtures[key];
			_customFixtures.Remove(key);
			_customFixturesToRemove.Add(info);
		}

		/// <summary>
		/// Removed custom fixtures are destroyed before pending cells are packed. Both steps feed
		/// the single mass reset at the end of ProcessUpdatedParts.
		/// </summary>
		public void ForceUpdateFixtures()
		{
			// Destroy old fixtures
			for (Int32 i = 0; i < _customFixturesToRemove.Count; i++)
			{
				var fixtureInfo = _customFixturesToRemove[i];
				var fix = fixtureInfo.Fixture;
				Body.DestroyFixture(fix);
				_fixtureTree.Remove(fixtureInfo.TreeKey);
			}
			_customFixturesToRemove.Clear();

			// Create new fixtures
			ProcessUpdatedParts();
		}

		#region Halfling Implementations
		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			base.WriteTo(writer, pt);
			writer.Write("Position", (Vector2D)Body.Position);
			writer.Write("Rotation", (Direction)Body.Rotation);
			writer.Write("LinearVelocity", (Vector2D)Body.LinearVelocity);
			writer.Write("AngularVelocity", Body.AngularVelocity);
			writer.Write("ObjectIndex", PhysicsNetworker.ObjectID.ObjectIndex);
		}

		/// <summary>
		/// Values are read back in the same keys WriteTo used. Position and rotation go through the
		/// ship, and velocities go through the wrapper instead of the body.
		/// </summary>
		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			base.ReadFrom(reader, pt);
			Ship.Location = reader.Read<Vector2D>("Position");
			Ship.Rotation = reader.Read<Direction>("Rotation");
			PhysicsWrapper.LinearVelocity = reader.Read<Vector2D>("LinearVelocity");
			PhysicsWrapper.AngularVelocity = (Angle)reader.Read<float>("AngularVelocity");
			PhysicsNetworker.ObjectIndex = reader.Read<Int32>("ObjectIndex");
		}
		#endregion

		#region Update

		protected override void Update(SceneRoot root)
		{
			ForceUpdateFixtures();
		}
		#endregion

		private void OnCreatedBody(object sender, EventArgs e)
		{
			foreach (Part part in Ship.Parts)
				OnPartAdded(part);
		}

		private void OnDestroyingBody(object sender, EventArgs e)
		{
			foreach (Part part in Ship.Parts)
				OnPartRemoved(part);
		}

		/// <summary>
		/// With no body yet nothing is queued; OnCreatedBody replays all parts once the body
		/// exists.
		/// </summary>
		private void OnPartAdded(Part part)
		{

			if (Body != null)
			{
				foreach (IntVector2D cell in part.GetCells())
					AddCell(cell, part.Rules.Density);
			}
		}

		private void OnPartRemoved(Part part)
		{
			if (Body != null)
			{
				foreach (IntVector2D cell in part.GetCells())
					RemoveCell(cell);
			}
		}

		/// <summary>
		/// Dictionary.Add throws if the cell is already pending.
		/// </summary>
		private void AddCell(IntVector2D cell, float density)
		{
			_newCells.Add(cell, density);
		}

		/// <summary>
		/// The whole rectangle containing the cell is destroyed and its other cells are requeued to
		/// be repacked. The cell is also dropped from the pending set in case it had never been
		/// given a fixture.
		/// </summary>
		private void RemoveCell(IntVector2D cell)
		{
			CellsFixtureInfo info;
			if (_fixturesByCell.TryGetValue(cell, out info))
			{
				IntRect fixtureRect = info.Rect;
				foreach (IntVector2D fRectCell in fixtureRect)
				{
					_fixturesByCell.Remove(fRectCell);
					if (fRectCell != cell)
						_newCells.Add(fRectCell, info.Density);
				}
				Body.DestroyFixture(info.Fixture);
				_fixtureTree.Remove(info.TreeKey);
			}
			_newCells.Remove(cell);
		}

		/// <summary>
		/// Probes the cell just outside the new rectangle on each side: left, right, top and
		/// bottom. A neighbour qualifies only with equal density, room under the cap, and the same
		/// span along the shared edge. Example: new rectangle at X 3, Y 0, 2 by 1, and a neighbour
		/// at X 0, Y 0, 3 by 1. Cell (2,0) finds the neighbour, so it is requeued and repacked with
		/// the new cells into a 5 by 1 rectangle. Only the first match is used.
		/// </summary>
		private bool CombineWithExistingFixture(IntRect newFixture, float density)
		{
			var leftCell = new IntVector2D(newFixture.Left - 1, newFixture.Top);
			CellsFixtureInfo fixture;
			if (_fixturesByCell.TryGetValue(leftCell, out fixture) && fixture.Rect.Width < MAX_FIXTURE_WIDTH &&
				fixture.Density == density && fixture.Rect.Y == newFixture.Y && fixture.Rect.Height == newFixture.Height)
			{
				ReAddFixture(fixture);
				return true;
			}

			var rightCell = new IntVector2D(newFixture.Right, newFixture.Top);
			if (_fixturesByCell.TryGetValue(rightCell, out fixture) && fixture.Rect.Width < MAX_FIXTURE_WIDTH &&
				fixture.Density == density && fixture.Rect.Y == newFixture.Y && fixture.Rect.Height == newFixture.Height)
			{
				ReAddFixture(fixture);
				return true;
			}

			var topCell = new IntVector2D(newFixture.Left, newFixture.Top - 1);
			if (_fixturesByCell.TryGetValue(topCell, out fixture) && fixture.Rect.Height < MAX_FIXTURE_HEIGHT &&
				fixture.Density == density && fixture.Rect.X == newFixture.X && fixture.Rect.Width == newFixture.Width)
			{
				ReAddFixture(fixture);
				return true;
			}

			var bottomCell = new IntVector2D(newFixture.Left, newFixture.Bottom);
			if (_fixturesByCell.TryGetValue(bottomCell, out fixture) && fixture.Rect.Height < MAX_FIXTURE_HEIGHT &&
				fixture.Density == density && fixture.Rect.X == newFixture.X && fixture.Rect.Width == newFixture.Width)
			{
				ReAddFixture(fixture);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Moves an existing fixture's cells back into the pending set so the caller's packing loop
		/// can absorb them.
		/// </summary>
		private void ReAddFixture(CellsFixtureInfo fixture)
		{
			Body.DestroyFixture(fixture.Fixture);
			_fixtureTree.Remove(fixture.TreeKey);
			IntRect fixtureRect = fixture.Rect;
			foreach (IntVector2D fRectCell in fixtureRect)
			{
				_fixturesByCell.Remove(fRectCell);
				_newCells.Add(fRectCell, fixture.Density);
			}
		}

		/// <summary>
		/// Common base for the objects stored in fixture UserData and in the tree. TreeKey is
		/// assigned right after insertion and used for removal.
		/// </summary>
		private abstract class FixtureInfo
		{
			public readonly Fixture Fixture;
			public int TreeKey;

			protected FixtureInfo(Fixture fixture)
			{
				Fixture = fixture;
			}

			public abstract Part GetContactPart(Vector2D localPoint, Ship ship);
		}

		private class CellsFixtureInfo : FixtureInfo
		{
			public readonly IntRect Rect;
			public readonly float Density;

			public CellsFixtureInfo(IntRect rect, float density, Fixture fixture)
				: base(fixture)
			{
				Rect = rect;
				Density = density;
			}

			/// <summary>
			/// The point is clamped 0.1 inside this rectangle, so a contact on an edge resolves to
			/// a cell of this fixture rather than a neighbour. For example, with Right 5, an x of
			/// 5.0 becomes 4.9.
			/// </summary>
			public override Part GetContactPart(Vector2D localPoint, Ship ship)
			{
				localPoint.X = Mathx.Clamp(localPoint.X, Rect.Left + 0.1f, Rect.Right - 0.1f);
				localPoint.Y = Mathx.Clamp(localPoint.Y, Rect.Top + 0.1f, Rect.Bottom - 0.1f);
				Part result = ship.Parts.GetPartUnderShipPoint(localPoint);
				return result;
			}
		}

		private class CustomFixtureInfo : FixtureInfo
		{
			private readonly Part _part;

			public CustomFixtureInfo(Part part, Fixture fixture)
				: base(fixture)
			{
				_part = part;
			}

			/// <summary>
			/// A custom collider always reports the part it was registered for, whatever the
			/// contact point.
			/// </summary>
			public override Part GetContactPart(Vector2D localPoint, Ship ship)
			{
				return _part;
			}
		}
	}
}
