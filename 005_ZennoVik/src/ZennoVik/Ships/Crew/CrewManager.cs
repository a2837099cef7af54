namespace ZennoVik.Ships.Crew {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.InteropServices;
	using Halfling;
	using Halfling.Collections;
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Halfling.Random;
	using Halfling.Scene.Dim2;
	using Halfling.Serialization;
	using Halfling.Serialization.Generic;
	using ZennoVik.Doodads;
	using ZennoVik.Ships.Parts;
	using ZennoVik.Ships.Rendering;

	/// <summary>A component that manages the crew on a ship.</summary>
	internal class CrewManager : ShipComponent, IEnumerable<Crewman> {
		#region Private Types
		/// <summary>Compares two crewman to provide a sorting order for the update list.</summary>
		private class CrewUpdateTimeComparer : IComparer<Crewman> {
			/// <summary>The singleton instance of this class.</summary>
			public static readonly CrewUpdateTimeComparer Instance = new CrewUpdateTimeComparer();


			private CrewUpdateTimeComparer() {
			}

			/// <summary>Compares two crewman's NextUpdateAt fields, or their ID's if those are equal.</summary>
			/// <param name="x">The first crewman.</param>
			/// <param name="y">The second crewman.</param>
			/// <returns>The comparison result.</returns>
			public int Compare(Crewman x, Crewman y) {
				// NOTE: We need to handle NextUpdateAt == infinity.  Normal subtraction (either of positive or
				// negative infinity) results in NaN, which in turn mess with binary searching.
				int diffResult = x.NextUpdateAt.CompareTo(y.NextUpdateAt);
				if (diffResult == 0) {
					// So they're both equal, fall back on the ID
					return x.SequenceID.CompareTo(y.SequenceID);
				}
				return diffResult;
			}
		}

		/// <summary>A combined wrapper containing a list of crewmen and their read-only version.</summary>
		private class CrewListWrapper {
			public readonly List<Crewman> List;
			public readonly ReadOnlyCollection<Crewman> ReadonlyList;


			public CrewListWrapper() {
				this.List = new List<Crewman>();
				this.ReadonlyList = this.List.AsReadOnly();
			}
		}
		#endregion


		/// <summary>The empty immutable collection of crewmen.</summary>
		private static readonly ReadOnlyCollection<Crewman> _emptyROC = new ReadOnlyCollection<Crewman>(new List<Crewman>());
		
		/// <summary>The manager's internal list of crewmen.</summary>
		/// <remarks>
		/// This list must always be sorted in order of increasing update time to allow the update function to efficiently find crew
		/// that need to be updated.
		/// </remarks>
		private readonly List<Crewman> _crew = new List<Crewman>();
		/// <summary>A map from ship cell locations to the list of crewmen inhabiting them.</summary>
		private readonly Dictionary<IntVector2D, CrewListWrapper> _cellsToCrewmen = new Dictionary<IntVector2D, CrewListWrapper>();
		/// <summary>A map from crewmen to the cell that they currently inhabit.</summary>
		private readonly Dictionary<Crewman, IntVector2D> _crewmenToCell = new Dictionary<Crewman, IntVector2D>();
		/// <summary>A queue of unused crew list wrappers for lists that are currently empty.</summary>
		private readonly Queue<CrewListWrapper> _unusedCrewListWrappers = new Queue<CrewListWrapper>();

		/// <summary>The current accumulated update time.</summary>
		private double _accumulatedUpdateTime;
		/// <summary>The index of the next crewman to update.</summary>
		private int _nextCrewmanToUpdate;
		private int p_killedCrew;


		#region Event Declarations
		/// <summary>Event fired when a crewman is in the process of being added to this ship. The ship reference is not set yet.</summary>
		public event Action<Crewman> CrewmanAdding;
		/// <summary>Event fired when a crewman has been added to this ship.</summary>
		public event Action<Crewman> CrewmanAdded;
		/// <summary>Event fired when a crewman is in the process of being removed from this ship. The ship reference is still valid.</summary>
		public event Action<Crewman> CrewmanRemoving;
		/// <summary>Event fired when a crewman has been removed from this ship.</summary>
		public event Action<Crewman> CrewmanRemoved;
		#endregion


		#region Public Properties
		/// <summary>Gets the number of crewmen on this ship.</summary>
		public int Count {
			get { return this._crew.Count; }
		}

		/// <summary>Gets the <see cref="Crewman"/> at the given index.</summary>
		/// <param name="index">The zero-based index of the crewman to get.</param>
		/// <returns>The <see cref="Crewman"/> at the requested index.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified index is out of range.</exception>
		public Crewman this[int index] {
			get { return this._crew[index]; }
		}

		/// <summary>The rules that drive crew update behavior.</summary>
		public CrewRules Rules {
			get { return this.Ship.Rules.Crew; }
		}

		/// <summary>Gets the total pseudo-cost of all crewmen belonging to this ship.</summary>
		public int TotalMoneyValue {
			get { return this.Count * this.Rules.CostPerCrewman; }
		}

		/// <summary>The number of crew killed on the ship</summary>
		public int KilledCrew {
			get { return this.p_killedCrew; }
			set { this.p_killedCrew = Math.Max(0, value); }
		}

		public float CrewTime => (float)this._accumulatedUpdateTime;

		public int TotalCrewCapacity {
			get { return this.Ship.Parts.TotalCrewCapacity; }
		}
		public int RemainingCrewCapacity {
			get { return this.TotalCrewCapacity - this.Count; }
		}
		#endregion


		#region Crewman Creation Functions
		/// <summary>Creates crewmen at the specified part.</summary>
		/// <param name="part">The part to create the crew at.</param>
		/// <param name="count">The number of crewmen to create at the part.</param>
		/// <exception cref="ArgumentNullException">The specified part is null.</exception>
		/// <exception cref="InvalidOperationException">The specified part does not belong to this ship.</exception>
		public void CreateCrewmenAtPart(Part part, int count) {
			if (part == null) {
				throw new ArgumentNullException("part");
			}
			if (part.Ship != this.Ship) {
				throw new InvalidOperationException("The specified part does not belong to the ship.");
			}

			for (int i = 0; i < count; ++i) {
				// Figure out a location and create a crewman
				Vector2D spawnLoc;
				Direction spawnRot;
				GetCrewLocRot(i, part, out spawnLoc, out spawnRot);

				this.CreateCrewman(spawnLoc, spawnRot);
			}
		}

		/// <summary>Creates a new crewman on this ship.</summary>
		/// <param name="loc">The crewman's location.</param>
		/// <param name="rot">The crewman's orientation.</param>
		/// <returns>The newly created crewman.</returns>
		public Crewman CreateCrewman(Vector2D loc, Direction rot) {
			var crewman = new Crewman(this.Rules, loc, rot);
			this.AddCrewman(crewman);
			return crewman;
		}

		/// <summary>Creates new crewmen at random parts of the ship, distributed such that each part gets crew proportional to its fill percentage.</summary>
		/// <param name="count">The number of crewmen to create.</param>
		public void CreateCrewmenAtRandomParts(int count) {
			if (count <= 0) {
				return;
			}

			// Choose the parts to spawn them at
			var wheel = new RouletteWheel<Part>();
			foreach (var part in this.Ship.Parts.Where(p => p.Rules.CrewCapacity > 0)) {
				wheel.Add(part, part.Rules.CrewCapacity);
			}

			var temp = new Dictionary<Part, int>();
			for (int i = 0; i < count; ++i) {
				Part part = wheel.PickRandom(App.Rand).Object;
				temp.TryGetValue(part, out int cur);
				temp[part] = cur + 1;
			}

			foreach (var kvp in temp) {
				this.CreateCrewmenAtPart(kvp.Key, kvp.Value);
			}
		}
		#endregion


		#region Crewman Add / Remove / Get
		/// <summary>Creates a new <see cref="CrewManager"/> instance.</summary>
		public CrewManager() {
			this.UpdateBucket = UpdateBuckets.Crew;
		}

		/// <summary>Adds an existing crewman to this ship.</summary>
		/// <param name="crewman">The crewman to add.</param>
		/// <exception cref="ArgumentNullException">The specified crewman is null.</exception>
		/// <exception cref="InvalidOperationException">The specified crewman already belongs to a ship.</exception>
		public void AddCrewman(Crewman crewman) {
			if (crewman == null) {
				throw new ArgumentNullException("crewman");
			}
			if (crewman.Ship != null) {
				throw new InvalidOperationException("The specified crewman already belongs to a ship.");
			}
			this.CrewmanAdding?.Invoke(crewman);

			// Add it to the update queue based on whether it is before or after the accumulated update time. After this point
			// the _accumulatedUpdateTime could be used, so we will use this time to adjust both
			crewman.NextUpdateAt += this._accumulatedUpdateTime;
			this.InsertCrewmanIntoUpdateList(crewman);

			// Add it to the cells to crew dictionary
			this.AddCrewmanToCell(crewman, crewman.CurrentCell);
			this._crewmenToCell.Add(crewman, crewman.CurrentCell);

			// Add it to the ship
			this.Ship.Components.Add(crewman);

			crewman.CurrentCellChanged += this.OnCrewmanCellChanged;

			this.CrewmanAdded?.Invoke(crewman);
		}

		/// <summary>Removes an existing crewman from this ship.</summary>
		/// <param name="crewman">The crewman to removed.</param>
		/// <param name="killed">If <c>true</c>, an enemy has killed the crewman</param>
		/// <exception cref="ArgumentNullException">The specified crewman is null.</exception>
		/// <exception cref="InvalidOperationException">The specified crewman does not belong to this ship.</exception>
		public void RemoveCrewman(Crewman crewman, bool killed) {
			if (crewman == null) {
				throw new ArgumentNullException("crewman");
			}
			if (crewman.Ship != this.Ship) {
				throw new InvalidOperationException("The specified crewman does not belong to the ship.");
			}

			this.CrewmanRemoving?.Invoke(crewman);

			crewman.CurrentCellChanged -= this.OnCrewmanCellChanged;

			// Remove it from the ship
			this.Ship.Components.Remove(crewman);

			// Remove it from the cells-to-crew dictionary
			if (!this.RemoveCrewmanFromCell(crewman, crewman.CurrentCell)) {
				throw new Exception("Internal error: Crewman was not present in the cells to crew map.");
			}

			if (!this._crewmenToCell.Remove(crewman)) {
				throw new Exception("Internal error: Crewman was not present in the crew to cell map.");
			}

			// Remove it to the update queue
			this.RemoveCrewmanFromUpdateList(crewman);
			crewman.NextUpdateAt -= this._accumulatedUpdateTime;

			this.CrewmanRemoved?.Invoke(crewman);
			if (killed) {
				this.KilledCrew++;
			}
		}

		/// <summary>Removes random crewmen from this ship.</summary>
		/// <param name="count">The number of crewmen to remove.</param>
		public void RemoveRandomCrew(int count) {
			for (int i = 0; i < count && this.Count > 0; ++i) {
				var crew = App.Rand.SelectElement(this._crew);
				this.RemoveCrewman(crew, false);
			}
		}

		public void AdjustCrewPopulation() {
			var remCrew = this.RemainingCrewCapacity;
			if (remCrew > 0) {
				this.CreateCrewmenAtRandomParts(remCrew);
			} else if (remCrew < 0) {
				this.RemoveRandomCrew(-remCrew);
			}
		}

		/// <summary>Gets a list of all the crew at a given cell.</summary>
		/// <param name="cell">The cell to get the crew from.</param>
		/// <returns>A read-only collection of all <see cref="Crewman"/> instances at the specified cell.</returns>
		public ReadOnlyCollection<Crewman> GetCrewAt(IntVector2D cell) {
			if (this._cellsToCrewmen.TryGetValue(cell, out CrewListWrapper wrapper)) {
				return wrapper.ReadonlyList;
			}
			return _emptyROC;
		}

		/// <summary>Gets a list of all the crew at a given cell.</summary>
		/// <param name="column">The column index of the cell to get the crew from.</param>
		/// <param name="row">The row index of the cell to get the crew from.</param>
		/// <returns>A read-only collection of all <see cref="Crewman"/> instances at the specified cell.</returns>
		public ICollection<Crewman> GetCrewAt(int column, int row) {
			return this.GetCrewAt(new IntVector2D(column, row));
		}

		/// <summary>Gets a list of crewmen found within the specified rectangular area.</summary>
		/// <param name="rect">The rectangular area in cell coordinates.</param>
		/// <returns>An object that can be enumerated to get the crewmen in the specified area.</returns>
		public IEnumerable<Crewman> GetCrewAt(IntRect rect) {
			for (int y = rect.Top; y < rect.Bottom; ++y) {
				for (int x = rect.Left; x < rect.Right; ++x) {
					foreach (var crew in this.GetCrewAt(x, y)) {
						yield return crew;
					}
				}
			}
		}
		#endregion


		#region IEnumerable<Crewman> Implementation
		/// <summary>Gets an enumerator that enumerates the crewmen in this manager.</summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<Crewman> GetEnumerator() {
			return this._crew.GetEnumerator();
		}

		/// <summary>Gets an enumerator that enumerates the crewmen in this manager.</summary>
		/// <returns>The enumerator.</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
		#endregion

		
		#region Serialization
		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}

			base.WriteTo(writer, pt);
			writer.Write("Crew", new List<Crewman>(this));
			writer.Write("KilledCrew", this.KilledCrew);
		}

		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null) {
			if (reader == null) {
				throw new ArgumentNullException("reader");
			}

			base.ReadFrom(reader, pt);

			Crewman[] result = reader.Read<Crewman[]>("Crew");
			foreach (var crew in result) {
				this.AddCrewman(crew);
			}
			this.KilledCrew = reader.ReadOptional("KilledCrew", 0);
		}
		#endregion


		#region Private Functions
		#region CrewList Helper Functions
		/// <summary>Inserts a crewman into the update list in it's proper position.</summary>
		/// <param name="c">The crewman to insert.</param>
		private void InsertCrewmanIntoUpdateList(Crewman c) {
			// Check for if it's the first crewman being inserted.
			if (this._crew.Count == 0) {
				this._crew.Add(c);
				return;
			}

			// NOTE: Because Infinity - Infinity is undefined we need to break into 2 cases here.

			// Get a guarded nextUpdateAt if we have a valid next update
			var nextUpdateAt = (this._nextCrewmanToUpdate > 0) ? this._crew[0].NextUpdateAt : float.MaxValue;
			int idx;
			// Check for if we are inserting before the next update position
			if (c.NextUpdateAt < nextUpdateAt) {
				idx = this._crew.BinarySearch(this._nextCrewmanToUpdate, this._crew.Count - this._nextCrewmanToUpdate, c,
					CrewUpdateTimeComparer.Instance);
				if (idx < 0) {
					idx = ~idx;
				}
				this._crew.Insert(idx, c);
			} else {
				// So we have to insert somewhere before the next item to update, our search region is therefore everything that comes before.
				idx = this._crew.BinarySearch(0, this._nextCrewmanToUpdate, c, CrewUpdateTimeComparer.Instance);
				if (idx < 0) {
					idx = ~idx;
				}
				this._crew.Insert(idx, c);
				// Move the index of the next guy to update accordingly
				++this._nextCrewmanToUpdate;
			}
		}

		/// <summary>Removes a crewman from the update list.</summary>
		/// <param name="c">The crewman to remove.</param>
		private void RemoveCrewmanFromUpdateList(Crewman c) {
			var nextUpdateAt = (this._nextCrewmanToUpdate > 0) ? this._crew[0].NextUpdateAt : float.MaxValue;

			// Check for if it's before or after the next update
			if (c.NextUpdateAt < nextUpdateAt) {
				int idx = this._crew.BinarySearch(this._nextCrewmanToUpdate, this._crew.Count - this._nextCrewmanToUpdate, c,
					CrewUpdateTimeComparer.Instance);
				this._crew.RemoveAt(idx);

				// Check for wrapping
				if (this._nextCrewmanToUpdate >= this._crew.Count) {
					this._nextCrewmanToUpdate = 0;
				}
			} else {
				// Otherwise, remove it from the stuff before the next to update
				int idx = this._crew.BinarySearch(0, this._nextCrewmanToUpdate, c, CrewUpdateTimeComparer.Instance);
				this._crew.RemoveAt(idx);

				// Adjust the next update index
				--this._nextCrewmanToUpdate;
			}
		}

		[Conditional("DEBUG")]
		private void VerifyListOrder() {
			double lastTime = Double.MinValue;
			// Check ordering
			for (int i = 0; i < this._crew.Count; ++i) {
				var c = this._crew[(i + this._nextCrewmanToUpdate) % this._crew.Count];
				lastTime = c.NextUpdateAt;
			}
		}
		#endregion

		/// <summary>Updates this ship's crewmen.</summary>
		/// <param name="root">The scene root that owns this component's node.</param>
		protected override void Update(SceneRoot root) {
			// Don't do anything if there are no crew, or paused
			if (this.Game.Clock.Paused || this._crew.Count == 0) {
				return;
			}

			float unitTime = 1f / this.Rules.CrewUpdatesPerSecond;
			
			// NOTE: This lets us progress exactly CrewUpdatesPerSecond iterations per second, regardless of frame rate or time scaling
			this._accumulatedUpdateTime += (float)this.Game.Clock.DeltaTime * this.Rules.CrewUpdatesPerSecond;

			Crewman crew;
			while ((crew = this._crew[this._nextCrewmanToUpdate]).NextUpdateAt <= this._accumulatedUpdateTime) {
				// Call the crewman's update
				crew.Update(this._accumulatedUpdateTime, unitTime);

				// Increment his time
				crew.NextUpdateAt += 1; 
				
				// Move to the next crewman
				this._nextCrewmanToUpdate = (this._nextCrewmanToUpdate + 1) % this._crew.Count;
			}
		}

		/// <summary>Called when a crewman's cell location changes.</summary>
		/// <param name="sender">The crewman that changed.</param>
		/// <param name="e">Unused.</param>
		private void OnCrewmanCellChanged(object sender, EventArgs e) {
			var crewman = (Crewman)sender;

			// Get the previous cell
			var oldCell = this._crewmenToCell[crewman];

			// And get rid of this crewman in the cells to crew dictionary
			this.RemoveCrewmanFromCell(crewman, oldCell);

			// Insert the crewman into the cell
			this.AddCrewmanToCell(crewman, crewman.CurrentCell);
			
			// Update the mapping for this crewman
			this._crewmenToCell[crewman] = crewman.CurrentCell;
		}

		/// <summary>Adds a crewman to a given cell.</summary>
		/// <param name="crewman">The crewman to add.</param>
		/// <param name="cell">The location in ship as well as in grid cell coordinates to add it at.</param>
		private void AddCrewmanToCell(Crewman crewman, IntVector2D cell) {
			if (!this._cellsToCrewmen.TryGetValue(cell, out CrewListWrapper crewList)) {
				this._cellsToCrewmen.Add(cell, crewList = this.GetCrewListWrapper());
			}
			crewList.List.Add(crewman);
		}

		/// <summary>Removes a crewman from a given cell.</summary>
		/// <param name="crewman">The crewman to remove.</param>
		/// <param name="cell">The cell the crewman is currently known to inhabit.</param>
		private bool RemoveCrewmanFromCell(Crewman crewman, IntVector2D cell) {
			if (this._cellsToCrewmen.TryGetValue(cell, out CrewListWrapper wrapper)) {
				var returnResult = wrapper.List.Remove(crewman);
				// Special cleanup of lists
				if (wrapper.List.Count == 0) {
					this._cellsToCrewmen.Remove(cell);
					this._unusedCrewListWrappers.Enqueue(wrapper);
				}
				return returnResult;
			}
			return false;
		}
		#endregion


		#region Private Helper Functions
		/// <summary>Gets a the position and rotation of a new crewman being created at a <see cref="Part"/>.</summary>
		/// <param name="partCrewIndex">The number of crewmen already created at this part.</param>
		/// <param name="part">The part.</param>
		/// <param name="loc">Gets a random location within the part.</param>
		/// <param name="rot">Gets a random initial rotation of the crewman.</param>
		private static void GetCrewLocRot(int partCrewIndex, Part part, out Vector2D loc, out Direction rot) {
			if (partCrewIndex < part.Rules.CrewSpawnLocations.Length) {
				// If we have a random location to pick from, use it
				var localLoc = part.Rules.CrewSpawnLocations[partCrewIndex];
				// NOTE: We don't use OfDirection here because it introduces some unsightly rounding errors.
				loc = part.TransformPointFromRules(localLoc);
			} else {
				// Otherwise pick a random location within the part
				// NOTE: We have to use the actual size here because if we use the cell size then we could get a spot at the
				// border of the part, which would be on the surface rather than in the middle of the part that it is supposed
				// to be in.
				var rect = ((Rect)part.Rect).Inflate(-0.5f, -0.5f);
				loc = new Vector2D(App.Rand.Single(rect.Left, rect.Right), App.Rand.Single(rect.Top, rect.Bottom));
			}
			
			// Generate a random initial rotation
			rot = App.Rand.Direction();
		}

		/// <summary>Gets a crew list wrapper from the queue or creates a new one if none are available.</summary>
		/// <returns>The crew list wrapper.</returns>
		private CrewListWrapper GetCrewListWrapper() {
			if (this._unusedCrewListWrappers.Count > 0) {
				// Reuse those!
				return this._unusedCrewListWrappers.Dequeue();
			}
			return new CrewListWrapper();
		}
		#endregion
	}

	[ReflectiveSerializable(Explicit = true)]
	internal class CrewRules {
		[Serial]
		/// <summary>The pseudo-cost of a crewman.</summary>
		public int CostPerCrewman;
		/// <summary>The fraction of the pseudo-cost gained back if a crewman is dumped into the intake manifold of a laser</summary>
		[Serial]
		public float FractionalFireRefund;
		/// <summary>The base movement speed of a crewman.</summary>
		[Serial]
		public float BaseSpeed;
		/// <summary>The speed at which crewmen turn.</summary>
		[Serial]
		public Angle RotationSpeed;
		/// <summary>The radius from a cell that a crewman checks for congestion.</summary>
		[Serial]
		public float CongestedRadius;
		/// <summary>Set how close doors get for a crewman to open them.</summary>
		[Serial]
		public float DoorOpenDistance;
		/// <summary>Set how close doors get for a crewman to close them after going through.</summary>
		[Serial]
		public float DoorCloseDistance;
		/// <summary>The rate as a percentage from 0.0f to 1.0f that crewmen say yes to jobs they're offered.</summary>
		[Serial]
		public float JobAssignmentRate;
		/// <summary>The maximum number of search iterations to try to find a crewman to assign to a job.</summary>
		[Serial]
		public int MaxCrewSearchIterations;
		/// <summary>The total increase in traffic from pathing on a path when it is calculated.</summary>
		[Serial]
		public float TotalPathTrafficIncrease;
		/// <summary>The number of crew updates per second.</summary>
		[Serial]
		public int CrewUpdatesPerSecond;
		/// <summary>Parameters for creating the crew atlas.</summary>
		[Serial]
		public AtlasTextureParams AtlasTextureParams;
		/// <summary>The material for the crew atlas.</summary>
		[Serial]
		public Material CrewAtlasMaterial;
		/// <summary>The walking crewman sprite.</summary>
		[Serial]
		public AtlasSprite WalkSprite;
		public AtlasQuad BaseWalkQuad;

		/// <summary>The carrying crewman sprite.</summary>
		[Serial]
		public AtlasSprite CarrySprite;
		public AtlasQuad BaseCarryQuad;

		/// <summary>The operating crewman sprite.</summary>
		[Serial]
		public AtlasSprite OperateSprite;
		public AtlasQuad BaseOperateQuad;

		/// <summary>The standing idle crewman sprite.</summary>
		[Serial]
		public AtlasSprite IdleSprite;
		public AtlasQuad BaseIdleQuad;
		/// <summary>The rules for the dead crew doodads.</summary>
		[Serial]
		public DeadmanRules Dead;
		public ShipRules ShipRules;
		/// <summary>Gets The refund that the player gets when they dump crewman down laser manifolds</summary>
		public int RefundPerCrewman => (int)(this.CostPerCrewman * this.FractionalFireRefund);
		
		public IEnumerable<AtlasSprite> GetAtlasSprites() {
			yield return this.WalkSprite;
			yield return this.CarrySprite;
			yield return this.OperateSprite;
			yield return this.IdleSprite;

			// Also get the carried ammo sprites
			foreach (var ammo in this.ShipRules.Ammo) {
				yield return ammo.CarriedSprite;
			}
		}
		
		public void BuildAtlas() {
			this.CrewAtlasMaterial.Texture = AtlasTools.BuildAtlas(this.GetAtlasSprites(), this.AtlasTextureParams);
			
			void CreateBaseQuad(AtlasSprite sprite, ref AtlasQuad baseQuad)
			{
				var rect = Rect.CenteredOn(sprite.Offset, sprite.Size);
				baseQuad = new AtlasQuad(rect, 0.0f, sprite);
			}

			CreateBaseQuad(this.WalkSprite, ref this.BaseWalkQuad);
			CreateBaseQuad(this.CarrySprite, ref this.BaseCarryQuad);
			CreateBaseQuad(this.OperateSprite, ref this.BaseOperateQuad);
			CreateBaseQuad(this.IdleSprite, ref this.BaseIdleQuad);
		}
	}
	
	/// <summary>Structure to hold info about a crewman's destination.</summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct Destination : IEquatable<Destination> {
		#region Public Members
		/// <summary>The type of destination.</summary>
		[FieldOffset(0)]
		public DestinationType Type;
		[FieldOffset(4)]
		public Vector2D Point;
		/// <summary>Stores data for a destination that is a rect coordinate.</summary>
		[FieldOffset(4)]
		public IntRect Rect;
		#endregion

		/// <summary>Creates a new destination from a ship coordinate.</summary>
		/// <param name="point">The ship coordinate point to create from.</param>
		public Destination(Vector2D point) {
			this.Type = DestinationType.Point;
			this.Rect = IntRect.Zero;
			this.Point = point;
		}

		/// <summary>Creates a new destination from a cell rectangle.</summary>
		/// <param name="rect">The cell rectangle to create from.</param>
		public Destination(IntRect rect) {
			this.Type = DestinationType.Rect;
			this.Point = Vector2D.Zero;
			this.Rect = rect;
		}

		#region IEquatable<Destination> Implementation
		/// <summary>Checks if the destination components are equal.</summary>
		/// <param name="obj">The destination to compare to.</param>
		public override bool Equals(object obj) {
			return obj is Destination && this.Equals((Destination)obj);
		}

		/// <summary>Checks if the destination components are equal.</summary>
		/// <param name="dest">The destination to compare to.</param>
		public bool Equals(Destination dest) {
			if (this.Type != dest.Type) {
				return false;
			}
			switch (this.Type) {
				case DestinationType.Point:
					return this.Point == dest.Point;
				case DestinationType.Rect:
					return this.Rect == dest.Rect;
				default:
					throw new NotSupportedException(String.Format("Unknown DestinationType '{0}'.", this.Type));
			}
		}

		public override int GetHashCode() {
			int hc = 17;
			hc = hc * 23 + this.Type.GetHashCode();
			switch (this.Type) {
				case DestinationType.Point:
					hc = hc * 23 + this.Point.GetHashCode();
					hc = hc * 23 + this.Type.GetHashCode();
					break;
				case DestinationType.Rect:
					hc = hc * 23 + this.Rect.GetHashCode();
					hc = hc * 23 + this.Type.GetHashCode();
					break;
				default:
					throw new NotSupportedException(String.Format("Unknown DestinationType '{0}'.", this.Type));
			}
			return hc;
		}

		public override string ToString() {
			switch (this.Type) {
				case DestinationType.Point:
					return this.Point.ToString();
				case DestinationType.Rect:
					return this.Rect.ToString();
				default:
					throw new NotSupportedException(String.Format("Unknown DestinationType '{0}'.", this.Type));
			}
		}

		/// <summary>Gets a cell coordinate for this destination.</summary>
		/// <returns>The cell this destination has been most arbitrarily classified as.</returns>
		/// <remarks>This could be useful for checking whether there is a <see cref="Parts.Part"/> there or not.</remarks>
		public IntVector2D GetSingleCell() {
			switch (this.Type) {
				case DestinationType.Point:
					return Ship.GetCellFromShipLoc(this.Point);
				case DestinationType.Rect:
					return this.Rect.Location;
				default:
					throw new NotSupportedException(String.Format("Unknown DestinationType '{0}'.", this.Type));
			}
		}
		#endregion

		#region Destination Operator Overloads
		public static bool operator ==(Destination left, Destination right) {
			return left.Equals(right);
		}

		public static bool operator !=(Destination left, Destination right) {
			return !left.Equals(right);
		}

		public static implicit operator Destination(Vector2D point) {
			return new Destination(point);
		}

		public static implicit operator Destination(IntRect rect) {
			return new Destination(rect);
		}
		#endregion
	}
}
