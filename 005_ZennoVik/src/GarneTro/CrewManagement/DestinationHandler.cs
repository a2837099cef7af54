/*
 * Tracks one crewman's current destination and turns it into the next location to walk toward.
 * Setting Destination unhooks the previous destination part and releases its path, then hooks the
 * part at the new destination's single cell. That part detaching, or changing operation so its
 * crew speed factor is zero, clears the destination and raises Invalidated. GetNextLocation is
 * polled for movement: it raises Arrived when a point is reached or a rect entered, and otherwise
 * finds a path through the ship's path service when none is held and walks its nodes.
 */
using System;
using Halfling;
using Halfling.App;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Crew.Pathing;

namespace ZennoVik.Ships.Crew
{
	internal class DestinationHandler
	{
		private readonly Crewman _crewman;
		private Part _destPart;
		private CrewPath _path;

		public event EventHandler<EventArgs> Arrived;
		public event EventHandler<EventArgs> Invalidated;

		/// <summary>
		/// Assigning an equal value does nothing. A different value detaches from the old part and
		/// path before attaching to the new part; no path is searched here, only on the next
		/// GetNextLocation call.
		/// </summary>
		public Destination? Destination
		{
			get { return p_dest; }
			set
			{
				if (value != p_dest)
				{
					if (p_dest.HasValue)
					{
						_destPart.Detaching -= OnDestinationInvalid;
						_destPart.OperationRevived -= OnDestinationOperationalStatusChanged;
						_destPart.OperationDestroyed -= OnDestinationOperationalStatusChanged;

						if (_path != null)
						{
							// Unsubscribing before ReleasePath keeps OnPathReleased from handling
							// a release that this setter already handles itself.
							_path.Released -= OnPathReleased;
							_crewman.Ship.Paths.ReleasePath(_path);
							_path = null;
						}
					}

					p_dest = value;

					if (p_dest.HasValue)
					{
						var cell = p_dest.Value.GetSingleCell();
						_destPart = _crewman.Ship.Parts[cell];

						_destPart.Detaching += OnDestinationInvalid;
						_destPart.OperationRevived += OnDestinationOperationalStatusChanged;
						_destPart.OperationDestroyed += OnDestinationOperationalStatusChanged;
					}
				}
			}
		}
		private Destination? p_dest;

		public DestinationHandler(Crewman crewman)
		{
			if (crewman == null) { throw new ArgumentNullException("crewman"); }

			_crewman = crewman;
			// The crewman detaching is treated like an invalid destination.
			_crewman.Detaching += OnDestinationInvalid;
		}

		public Vector2D GetNextLocation()
		{
			var location = _crewman.Location;

			if (Destination == null) { return location; }

			switch (Destination.Value.Type)
			{
			case DestinationType.Point:
				// A point is steered to directly only once the crewman is in its cell; from other
				// cells control falls through to path following.
				if (_crewman.CurrentCell == Ship.GetCellFromShipLoc(Destination.Value.Point))
				{
					var targetLoc = Destination.Value.Point;
					if (location == targetLoc)
					{
						Arrive();
					}

					return targetLoc;
				}
				break;
			case DestinationType.Rect:
				// A rect has no direct steering; being anywhere inside it counts as arrival.
				if (((Rect)Destination.Value.Rect).Contains(location))
				{
					Arrive();
				}
				break;

			default:
				throw new NotSupportedException("Unknown DestinationType '" + Destination.Value.Type + "'.");
			}

			// Arrive clears Destination, but an Arrived handler may already have set a new one, in
			// which case pathing continues toward that.
			if (Destination == null) { return location; }

			if (_path == null)
			{
				_path = _crewman.Ship.Paths.FindPath(_crewman.CurrentCell, Destination.Value, true);

				// No path found
				if (_path == null)
				{
					// When the search stopped at its limit the destination is kept and _path stays
					// null, so the search is retried on the next call.
					if (!_crewman.Ship.Paths.DidReachSearchLimit)
					{
						Destination = null;
						InvokeInvalidated();
					}
					return location;
				}

				_path.Released += OnPathReleased;
			}

			// Path nodes are cells; they are offset by Vector2D.Half before being used as a
			// location.
			var nextLoc = (Vector2D)_path.CurrentNode + Vector2D.Half;
			// Skips nodes the crewman already stands on, so its own location is only returned once
			// the path is finished.
			while (!_path.IsFinished && location == nextLoc)
			{
				nextLoc = (Vector2D)_path.GetNextNode() + Vector2D.Half;
			}

			return nextLoc;
		}

		public void DrawPath(Color color)
		{
			if (_path == null) { return; }

			// Draws Count - 1 segments between consecutive node positions, so a one-node path
			// draws nothing.
			for (int i = 0; i < _path.Path.Count - 1; i++)
			{
				var currentCell = (Vector2D)_path.Path[i] + Vector2D.Half;
				var nextCell = (Vector2D)_path.Path[i + 1] + Vector2D.Half;
				
				var seg = new Segment(currentCell, nextCell);
				var segGraphic = new Seg(seg, color);
				Renderer.Draw(ref segGraphic);
			}
		}


        private void Arrive()
        {
            // Cleared before raising Arrived so handlers see no destination and may assign a new
            // one.
            Destination = null;
			InvokeArrived();
        }
		private void OnDestinationInvalid(object sender, EventArgs e)
		{
			if (Destination != null)
			{
				Destination = null;
				InvokeInvalidated();
			}
		}
		private void OnPathReleased(object sender, EventArgs e)
		{
			// The path was released elsewhere; dropping it makes the next GetNextLocation search
			// again.
			_path.Released -= OnPathReleased;
			_path = null;
		}
		private void OnDestinationOperationalStatusChanged(object sender, EventArgs e)
		{
			var part = (Part)sender;
			// The part counts as unusable when its crew speed factor for an input of 0 is 0.
			if (part.GetCrewSpeedFactor(0f) == 0f)
			{
				OnDestinationInvalid(sender, e);
			}
		}

		private void InvokeArrived() { if (Arrived != null) { Arrived(this, EventArgs.Empty); } }
		private void InvokeInvalidated() { if (Invalidated != null) { Invalidated(this, EventArgs.Empty); } }
    }
}
