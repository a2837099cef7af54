namespace ZennoVik.Ships.Crew {
	using System;
	using Halfling;
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Halfling.Scene.Dim2;
	using ZennoVik.Ships.Crew.Pathing;
	using ZennoVik.Ships.Parts;

	/// <summary>A class to encapsulate crewman destination (and thus pathing) behavior.</summary>
	internal class DestinationHandler {
		#region Events
		/// <summary>An event fired when the crewman has arrived to where he was going.</summary>
		public event EventHandler<EventArgs> Arrived;
		/// <summary>
		/// An event fired when the destination has become suddenly invalid and could not be fixed (typically means the
		/// destination was removed from the ship).
		/// </summary>
		public event EventHandler<EventArgs> Invalidated;
		#endregion

		#region Private Members
		/// <summary>The crewman this destination handler is part of.</summary>
		private readonly Crewman _crewman;
		/// <summary>Gets or sets the destination's target.</summary>
		private Destination? p_dest;
		/// <summary>The part that contains the destination being pathed to.</summary>
		private Part _destPart;
		private CrewPath _path;
		private bool _seekingFinalPoint = false;
		#endregion

		#region Public Properties
		/// <summary>Gets or sets the destination's target.</summary>
		public Destination? Destination {
			get { return this.p_dest; }
			set {
				if (value != this.p_dest) {
					// First detach from the old destination
					if (p_dest != null) {
						this._destPart.Detaching -= this.OnDestinationInvalid;
						if (this._path != null) {
							this._path.Released -= this.OnPathReleased;
							this._crewman.Ship.Paths.ReleasePath(this._path);
							this._path = null;
						}
					}

					this.p_dest = value;
					this._seekingFinalPoint = false;

					// Get a new part, if necessary
					if (p_dest != null) {
						IntVector2D cell = this.p_dest.Value.GetSingleCell();
						this._destPart = this._crewman.Ship.Parts[cell, PartRectType.Normal];

						// Now attach to the new destination
						this._destPart.Detaching += this.OnDestinationInvalid;
					}
				}
			}
		}
		#endregion

		#region Public Functions
		/// <summary>Creates a new <see cref="DestinationHandler"/> instance.</summary>
		/// <param name="crewman">The crewman this destination handler is part of.</param>
		public DestinationHandler(Crewman crewman) {
			if (crewman == null) {
				throw new ArgumentNullException("crewman");
			}

			this._crewman = crewman;
			// Attach to our own detaching to let us clean up
			this._crewman.Detaching += this.OnDestinationInvalid;
		}

		/// <summary>
		/// Gets the next location that the crewman should head to to make progress towards his destination, and whether
		/// he has arrived at his destination.
		/// </summary>
		/// <param name="curLoc">The crewman's current location.</param>
		/// <param name="arrived">When the function returns, set to true if the crewman has already arrived at his destination.</param>
		/// <returns>The location that the crewman should head towards to try to get to his destination.</returns>
		public Vector2D GetNextLocation(Vector2D curLoc, out bool arrived) {
			arrived = false;

			// Nothing to do if we don't have a valid destination
			if (this.Destination == null) {
				return curLoc;
			}

			// Check if we've arrived to our destination
			switch (this.Destination.Value.Type) {
				case DestinationType.Point:
					if (curLoc == this.Destination.Value.Point) {
						arrived = true;
						return curLoc;
					}
					break;
				case DestinationType.Rect:
					// NOTE: Rect check is done with a slightly deflated rect so that a crewman will not try to go all the way
					// back from an adjacent cell to the center of that cell
					if (((Rect)this.Destination.Value.Rect).Inflate(-0.25f, -0.25f).Contains(curLoc)) {
						arrived = true;
						return curLoc;
					}
					break;
				default:
					throw new NotSupportedException(String.Format("Unknown DestinationType '{0}'.", this.Destination.Value.Type));
			}

			// Otherwise go towards our next node, recalculating as necessary
			// If we don't have a path yet requested, request one
			if (this._path == null) {
				this._path = this._crewman.Ship.Paths.FindPath(this._crewman.CurrentCell, this.Destination.Value);
				if (this._path == null) {
					this.Destination = null;
					this.Invalidated?.Invoke(this, EventArgs.Empty);
					return curLoc;
				}
				this._path.Released += this.OnPathReleased;
			}

			// NOTE: This cast is okay because IntVector2D is the same representation as Vector2D cast.  We always need
			// to aim for the 0.5f part as well (middle of a cell), or voyage deep into the walls.
			var nextLoc = (Vector2D)this._path.CurrentNode + Vector2D.Half;
			// Check if we're already there
			if ((curLoc == nextLoc) && !this._seekingFinalPoint) {
				// Are we also at the end of the path?
				if (this._path.IsFinished) {
					// Enter an endgame mode and start aiming for specific points
					this._seekingFinalPoint = true;
				} else {
					nextLoc = (Vector2D)this._path.GetNextNode() + Vector2D.Half;
				}
			}

			if (this._seekingFinalPoint && this.Destination.Value.Type == DestinationType.Point) {
				return this.Destination.Value.Point;
			}

			return nextLoc;
		}

		/// <summary>Marks this crewman as having arrived at their most recent destination.</summary>
		/// <remarks>
		/// This will cause the destination to be wiped out, and therefore the crewman to look for another destination
		/// to move to if any are available, otherwise they will stay idle.  The <see cref="Arrived"/> event will also
		/// be fired.
		/// </remarks>
		public void Arrive() {
			this.Destination = null;

			this.Arrived?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Draws the current path of this destination.</summary>
		/// <param name="color">The color to draw the path with.</param>
		public void DrawPath(Color color) {
			if (this._path == null) {
				return;
			}

			for (int i = 0; i < this._path.Path.Count - 1; ++i) {
				var start = (Vector2D)this._path.Path[i] + Vector2D.Half;
				var end = (Vector2D)this._path.Path[i + 1] + Vector2D.Half;
				var seg = new Segment(start, end);
				var graphic = new Seg(seg, color);
				App.Graphics.Draw(ref graphic);
			}
		}
		#endregion

		#region Private Functions
		/// <summary>Called when the destination is invalidated.</summary>
		/// <param name="sender">Unused.</param>
		/// <param name="e">Unused.</param>
		private void OnDestinationInvalid(object sender, EventArgs e) {
			if (this.Destination != null) {
				this.Destination = null;
				this.Invalidated?.Invoke(this, EventArgs.Empty);
			}
		}

		private void OnPathReleased(object sender, EventArgs e) {
			// The manager has probably recycled the path, so clear it out
			this._path.Released -= this.OnPathReleased;
			this._path = null;
		}
		#endregion
	}
}
