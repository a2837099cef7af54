/*
 * Keeps a ship's crew in a list and in two maps between grid cells and crewmen, and keeps all
 * three in step as crewmen are added, removed or change cell. Adding and removing raise before and
 * after events and register the crewman as a ship component. Unless localOnly is set, each change
 * is sent by RPC to the other peers, whose handlers replay it locally. Parts that need crew get it
 * through CreateCrewmenForPart, which reassigns unowned crewmen before it creates new ones. Update
 * runs the full crew simulation only on owned ships, and ReadFrom restores saved crew through
 * local-only adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.App;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Network.Rpc;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Crew
{
	/// <summary>
	/// A scene component that manages crew on a ship.
	/// </summary>
	internal class CrewManager : ShipComponent, IEnumerable<Crewman>
	{
		#region Events
		public event Action<Crewman> CrewmanAdding;

		public event Action<Crewman> CrewmanAdded;

		public event Action<Crewman> CrewmanRemoving;

		public event Action<Crewman> CrewmanRemoved;
		#endregion

		#region Fields
		/// <summary>
		/// These fields are bound by name to the RPC methods below; the add call wraps the crewman
		/// in ByValue, while the remove call passes the Crewman itself.
		/// </summary>
		[RpcInvoker("AddCrewmanRpc")]
		private readonly RpcActionInvoker<ByValue<Crewman>> _addCrewmanRpc = null;
		[RpcInvoker("RemoveCrewmanRpc")]
		private readonly RpcActionInvoker<Crewman> _removeCrewmanRpc = null;

		private readonly List<Crewman> _crew = new List<Crewman>();
		/// <summary>
		/// Several crewmen may share a cell here; _crewmenToCell records the cell each crewman was
		/// filed under, so OnCrewmanCellChanged can find the old key after CurrentCell has already
		/// moved.
		/// </summary>
		private readonly MultiDictionary<IntVector2D, Crewman> _cellsToCrewmen = new MultiDictionary<IntVector2D, Crewman>(false);
		private readonly Dictionary<Crewman, IntVector2D> _crewmenToCell = new Dictionary<Crewman, IntVector2D>();
		#endregion

		#region Properties
		public int Count
		{
			get { return _crew.Count; }
		}

		public Crewman this[int index]
		{
			get { return _crew[index]; }
		}

		public CrewRules Rules
		{
			get { return Ship.Rules.Crew; }
		}
		#endregion


		public CrewManager()
			: base(true)
		{
			UpdateBucket = 10;
		}


		#region Methods
		public void CreateCrewmenForPart(Part part, int count, bool localOnly = false)
		{
			if (part == null)
				throw new ArgumentNullException("part");
			if (part.Ship != Ship)
				throw new InvalidOperationException("The specified part does not belong to the ship.");

			// Each index picks its own spawn point through GetCrewLocRot; because
			// useExistingUnowned is true, unowned crewmen are handed to the part first.
			for (int i = 0; i < count; i += 1)
			{
				Vector2D loc;
				Direction rot;
				GetCrewLocRot(i, part, out loc, out rot);
				Ship.Crew.CreateCrewman(loc, rot, part, true, localOnly);
			}
		}

		public Crewman CreateCrewman(Vector2D loc, Direction rot, Part ownedBy, bool useExistingUnowned, bool localOnly = false)
		{
			if (!IsOwned)
				throw new InvalidOperationException("Cannot create a crewman for a non-owned ship.");

			// A reused crewman only gains an owner: loc and rot are ignored, and it is neither
			// re-added nor sent to peers.
			Crewman result = (useExistingUnowned ? _crew.FirstOrDefault(c => c.OwnedBy == null) : null);
			if (result != null)
				result.OwnedBy = ownedBy;
			else
			{
				result = new Crewman(Rules, ownedBy, loc, rot);
				AddCrewman(result, localOnly);
			}

			return result;
		}

		public void AddCrewman(Crewman crewman, bool localOnly = false)
		{
			if (crewman == null)
				throw new ArgumentNullException("crewman");
			if (crewman.Ship != null)
				throw new InvalidOperationException("The specified crewman already belongs to a ship.");
			if (!localOnly && !IsOwned)
				throw new InvalidOperationException("Cannot add a crewman to a non-owned ship.");

			// The Adding event fires before any state changes, so a handler that throws leaves
			// nothing registered.
			InvokeCrewmanAdding(crewman);

			_crew.Add(crewman);
			_cellsToCrewmen.Add(crewman.CurrentCell, crewman);
			_crewmenToCell.Add(crewman, crewman.CurrentCell);
			// After each Add, all three collections must hold _crew.Count entries; a crewman
			// already in _crewmenToCell makes Dictionary.Add throw before this check.
			if (_cellsToCrewmen.Values.Count != _crew.Count ||
					_crewmenToCell.Count != _crew.Count)
				throw new InvalidOperationException("Internal error: Crew map count mismatch.");

			Ship.Components.Add(crewman);
			crewman.CurrentCellChanged += OnCrewmanCellChanged;

			InvokeCrewmanAdded(crewman);

			// RPC handlers and ReadFrom pass localOnly, so a change that came from elsewhere is
			// not sent on again.
			if (!localOnly)
				_addCrewmanRpc.Invoke(crewman, RpcReceivers.Others);
		}

		public void RemoveCrewman(Crewman crewman, bool localOnly = false)
		{
			if (crewman == null)
				throw new ArgumentNullException("crewman");
			if (crewman.Ship != Ship)
				throw new InvalidOperationException("The specified crewman does not belong to the ship.");
			if (!localOnly && !IsOwned)
				throw new InvalidOperationException("Cannot remove a crewman from a non-owned ship.");

			InvokeCrewmanRemoving(crewman);

			// Unsubscribing first keeps a cell change during teardown from touching maps that are
			// being emptied.
			crewman.CurrentCellChanged -= OnCrewmanCellChanged;
			Ship.Components.Remove(crewman);
			// CurrentCell matches the stored key, because OnCrewmanCellChanged rewrites both maps
			// on every move.
			if (!_cellsToCrewmen.Remove(crewman.CurrentCell, crewman))
				throw new InvalidOperationException("Internal error: Crewman was not present in the cells to crew map.");
			if (!_crewmenToCell.Remove(crewman))
				throw new InvalidOperationException("Internal error: Crewman was not present in the crew to cell map.");
			_crew.Remove(crewman);
			if (_cellsToCrewmen.Values.Count != _crew.Count ||
					_crewmenToCell.Count != _crew.Count)
				throw new InvalidOperationException("Internal error: Crew map count mismatch.");

			InvokeCrewmanRemoved(crewman);

			if (!localOnly)
				_removeCrewmanRpc.Invoke(crewman, RpcReceivers.Others);
		}

		public void RepopulateCrewmen()
		{
			// Example: a part with CrewToSpawn 3 that owns one crewman gives num 2, so two more
			// are created or reassigned.
			foreach (Part part in Ship.Parts.Where(p => p.Rules.CrewToSpawn > 0))
			{
				// This copy is the variable the counting lambda captures.
				Part curPart = part;
				int count = Enumerable.Count(this, c => c.OwnedBy == curPart);
				int num = (part.Rules.CrewToSpawn - count);
				if (num > 0)
					CreateCrewmenForPart(part, num);
			}
		}

		public void RemoveCrewmenOwnedBy(Part part, bool localOnly = false)
		{
			// The matches are copied first because RemoveCrewman changes _crew, which cannot be
			// changed while it is being enumerated.
			List<Crewman> crewToRemove = new List<Crewman>(_crew.Where(c => c.OwnedBy == part));
			foreach (Crewman crewman in crewToRemove)
				RemoveCrewman(crewman, localOnly);
		}

		public ICollection<Crewman> GetCrewAt(IntVector2D cell)
		{
			return _cellsToCrewmen[cell];
		}

		public ICollection<Crewman> GetCrewAt(int column, int row)
		{
			return GetCrewAt(new IntVector2D(column, row));
		}

		public IEnumerable<Crewman> GetCrewAt(IntRect rect)
		{
			// Bottom and Right are exclusive: Left 0, Right 2, Top 0, Bottom 1 visits cells (0,0)
			// and (1,0). Results are produced lazily.
			for (int v = rect.Top; v < rect.Bottom; ++v)
				for (int h = rect.Left; h < rect.Right; ++h)
					foreach (var cm in GetCrewAt(h, v))
						yield return cm;
		}

		public IEnumerator<Crewman> GetEnumerator()
		{
			return _crew.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Draw()
		{
			Renderer.SetToMaterial(Rules.CrewAtlasMaterial);

			// Darkening scales with BlueprintShowFactor: at 0 the color is unchanged, and at 1 it
			// is fully multiplied by the darken color.
			if (GameRoot != null && GameRoot.BlueprintShowFactor != 0f)
			{
				Renderer.Color *=
						Color.Lerp(Color.White, Ship.Rules.Blueprints.DarkenColorWhenShowingBlueprints,
						GameRoot.BlueprintShowFactor);
			}
			
			for (int i = 0; i < _crew.Count; i += 1)
				_crew[i].Draw();
		}

		public void DrawPaths(Vector2D mouseWorldLoc)
		{
			// Paths are drawn in ship space, so the world transform is swapped to the node's and
			// restored at the end.
			Matrix curWorldTransform = Renderer.WorldTransform;
			Renderer.WorldTransform = Node.WorldTransform;

			Renderer.SetToMaterial(null);
			foreach (var crewman in _crew)
				crewman.DrawPath(Color.White);

			Vector2D mouseShipLoc = Ship.TransformPointFromWorld(mouseWorldLoc);
			// Crewmen within 0.5 units of the mouse (squared distance under 0.25) have their path
			// drawn again in red over the white one.
			foreach (var crewman in _crew)
			{
				if (mouseShipLoc.DistanceSquaredTo(crewman.Location) < 0.5f.Squared())
					crewman.DrawPath(Color.Red);
			}

			Renderer.WorldTransform = curWorldTransform;
		}

		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			base.WriteTo(writer, pt);

			writer.Write("Crew", new List<ByValue<Crewman>>(this.Select(c => (ByValue<Crewman>)c)));
		}

		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			base.ReadFrom(reader, pt);

			// Loaded crewmen are added with localOnly, which skips both the ownership check and
			// the broadcast.
			ByValue<Crewman>[] crew = reader.Read<ByValue<Crewman>[]>("Crew");
			foreach (ByValue<Crewman> c in crew)
			{
				Crewman crewman = c;
				AddCrewman(crewman, true);
			}
		}

		protected override void Update(SceneRoot root)
		{
			// A paused clock freezes all crew, including rotation and doors.
			if (GameRoot.Clock.Paused)
				return;

			// Only owned ships run each crewman's full Update; other peers just turn crewmen
			// toward their facing and keep held doors current.
			if (Ship.IsOwned)
			{
				for (int i = 0; i < _crew.Count; i += 1)
				{
					_crew[i].Update();
					_crew[i].UpdateHeldDoor();
				}
			}
			else
			{
				for (int i = 0; i < _crew.Count; i += 1)
				{
					_crew[i].UpdateRotation();
					_crew[i].UpdateHeldDoor();
				}
			}
		}
		#endregion

		#region Utilities
		private void OnCrewmanCellChanged(object sender, EventArgs e)
		{
			Crewman crewman = (Crewman)sender;

			// CurrentCell already holds the new cell, so the old one has to come from
			// _crewmenToCell.
			IntVector2D originalCell = _crewmenToCell[crewman];
			_cellsToCrewmen.Remove(originalCell, crewman);
			_cellsToCrewmen.Add(crewman.CurrentCell, crewman);
			_crewmenToCell[crewman] = crewman.CurrentCell;
			if (_cellsToCrewmen.Values.Count != _crew.Count ||
					_crewmenToCell.Count != _crew.Count)
				throw new InvalidOperationException("Internal error: Crew map count mismatch.");
		}

		private static void GetCrewLocRot(int partCrewIndex, Part part, out Vector2D loc, out Direction rot)
		{
			// Example: with two listed spawn locations and three crewmen, indices 0 and 1 use the
			// transformed locations and index 2 gets a random point inside part.Rect; the rotation
			// is random in every case.
			if (partCrewIndex < part.Rules.CrewSpawnLocations.Length)
				loc = part.TransformPointFromRules(part.Rules.CrewSpawnLocations[partCrewIndex]);
			else
			{
				Rect bounds = part.Rect;
				loc = new Vector2D(App.Rand.Single(bounds.Left, bounds.Right),
															App.Rand.Single(bounds.Top, bounds.Bottom));
			}

			rot = App.Rand.Direction();
		}

		/// <summary>
		/// The receiver replays the change with localOnly true, so it passes the non-owned check
		/// and does not echo the call back.
		/// </summary>
		[Rpc(Accessibility = RpcAccessibility.Owner)]
		private void AddCrewmanRpc(ByValue<Crewman> crewman)
		{
			AddCrewman(crewman, true);
		}

		[Rpc(Accessibility = RpcAccessibility.Owner)]
		private void RemoveCrewmanRpc(Crewman crewman)
		{
			RemoveCrewman(crewman, true);
		}

		/// <summary>
		/// The null check skips raising the event when it has no subscribers.
		/// </summary>
		private void InvokeCrewmanAdding(Crewman crewman)
		{
			if (CrewmanAdding != null)
				CrewmanAdding(crewman);
		}

		private void InvokeCrewmanAdded(Crewman crewman)
		{
			if (CrewmanAdded != null)
				CrewmanAdded(crewman);
		}

		private void InvokeCrewmanRemoving(Crewman crewman)
		{
			if (CrewmanRemoving != null)
				CrewmanRemoving(crewman);
		}

		private void InvokeCrewmanRemoved(Crewman crewman)
		{
			if (CrewmanRemoved != null)
				CrewmanRemoved(crewman);
		}
		#endregion
	}
}
