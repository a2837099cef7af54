/*
 * Moves a 2D camera node each input frame through keyboard and screen-edge panning, keyboard zoom,
 * eased mouse-wheel zoom, middle-button drag panning and following a set of focused ships. Input
 * runs these steps in a fixed order with a flag raised, so the transform-changed handler resyncs
 * the target scale only for changes made outside input. Any manual pan clears the focus list, and
 * ZoomOutToFit only raises the target scale, which the wheel step then eases toward.
 */
namespace ZennoVik.Game.Cameras
{
	using System;
	using System.Collections.Generic;
	using Halfling;
	using Halfling.Timing;
	using Halfling.Input;
	using Halfling.Geometry;
	using Halfling.Graphics.Text;
	using Halfling.Scene.Dim2;
	using Ships;

	class ViewController : Component
	{
		readonly Viewport _viewport;
		readonly List<Ship> _focusedShips = new List<Ship>();

		public CameraRules Rules { get { return ZennoVikApp.Rules.Game.Camera; } }

		/// <summary>
		/// World mouse point from the previous dragging frame; null when the middle button is up,
		/// so the first frame of a drag moves nothing.
		/// </summary>
		Vector2D? _lastWorldMouseLoc;
		/// <summary>
		/// Scale the wheel step eases the node toward; ZoomOutToFit may leave it outside
		/// MinScale..MaxScale until the wheel step clamps it.
		/// </summary>
		float _targetScale;
		bool _inputing = false;

		public ViewController(Viewport viewport)
		{
			if(viewport == null)
				throw new System.ArgumentNullException("viewport");

			_viewport = viewport;
		}

		public void FocusOn(IEnumerable<Ship> ships)
		{
			if(ships == null)
				throw new ArgumentNullException("ships");
			_focusedShips.Clear();
			_focusedShips.AddRange(ships);
		}

		public void ZoomOutToFit(Vector2D size)
		{
			// View size divided by UniformScale is the world size per unit of scale: a view 1000
			// high at scale 2 gives 500, so a size.Y of 400 with factor 1.2 needs 480/500 = 0.96.
			// The larger axis wins so both fit.
			var zoomNecessary
				= Math.Max(size.Y * Rules.ZoomToFitFactor / (_viewport.GetWorldViewRect().Size.Y / Node.UniformScale),
					size.X * Rules.ZoomToFitFactor / (_viewport.GetWorldViewRect().Size.X / Node.UniformScale));
			// Only ever raises the target, never zooms in.
			_targetScale = Math.Max(_targetScale, zoomNecessary);
		}

		public void ClearFocus()
		{
			_focusedShips.Clear();
		}

		protected override void OnComponentActivated()
		{
			Node.LocalTransformChanged += OnTransformChanged;
			// Starting the target at the current scale keeps the wheel step idle until something
			// changes.
			_targetScale = Node.UniformScale;
		}

		protected override void OnComponentDeactivated()
		{
			Node.LocalTransformChanged -= OnTransformChanged;
		}

		void OnTransformChanged(object sender, EventArgs e)
		{
			// Outside changes reset the target so the easing does not drag the scale back.
			if(_inputing == false)
				_targetScale = Node.UniformScale;
		}

		protected override void Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
		{
			_inputing = true;
			{
				// Keyboard zoom sets the target to the new scale before the wheel step, so that
				// step does not undo it in the same frame.
				ApplyPan(GetTotalPan());
				ApplyZoom(GetTotalZoom());
				ZoomByMouseWheel();
				PanByMouseDrag(worldMouseLoc);
				TrackFocusedShips();
			}
			_inputing = false;
		}

		Vector2D GetTotalPan()
		{
			var pan = Vector2D.Zero;

			if(App.Keyboard.KeyIsDown(false, Key.A))
				pan.X -= (float)(Rules.KeyboardPanSpeed * App.Clock.DeltaTime);
			if(App.Keyboard.KeyIsDown(false, Key.D))
				pan.X += (float)(Rules.KeyboardPanSpeed * App.Clock.DeltaTime);
			if(App.Keyboard.KeyIsDown(false, Key.W))
				pan.Y -= (float)(Rules.KeyboardPanSpeed * App.Clock.DeltaTime);
			if(App.Keyboard.KeyIsDown(false, Key.S))
				pan.Y += (float)(Rules.KeyboardPanSpeed * App.Clock.DeltaTime);

			App.Mouse.Enable();

			if(App.Mouse.Location.X < Rules.MousePanBorderThickness)
				pan.X -= (float)(Rules.MousePanSpeed * App.Clock.DeltaTime);
			if(App.Mouse.Location.X >= App.Window.Size.X - Rules.MousePanBorderThickness)
				pan.X += (float)(Rules.MousePanSpeed * App.Clock.DeltaTime);
			if(App.Mouse.Location.Y < Rules.MousePanBorderThickness)
				pan.Y -= (float)(Rules.MousePanSpeed * App.Clock.DeltaTime);
			if(App.Mouse.Location.Y >= App.Window.Size.Y - Rules.MousePanBorderThickness)
				pan.Y += (float)(Rules.MousePanSpeed * App.Clock.DeltaTime);

			App.Mouse.Disable();

			return pan;
		}

		/// <summary>
		/// U or G zooms in and O or N zooms out, by one unit per second held; both together cancel.
		/// </summary>
		static float GetTotalZoom()
		{
			var zoom = 0f;

			if(App.Keyboard.KeyIsDown(false, Key.U) || App.Keyboard.KeyIsDown(false, Key.G))
				zoom += (float)App.Clock.DeltaTime;
			if(App.Keyboard.KeyIsDown(false, Key.O) || App.Keyboard.KeyIsDown(false, Key.N))
				zoom -= (float)App.Clock.DeltaTime;

			return zoom;
		}

		void ApplyPan(Vector2D pan)
		{
			if(pan != Vector2D.Zero)
			{
				ClearFocus();
				// The pan is built in the camera's own frame and converted into the parent's
				// coordinates before moving the node.
				pan = ParentNode.TransformVectorFrom(pan, Node);
				Node.Location += pan;
			}
		}

		void ApplyZoom(float zoom)
		{
			if(zoom != 0)
			{
				var scalar = Node.UniformScale;
				// Exponential in held time: factor 2 held for half a second multiplies the scale
				// by about 1.41.
				scalar *= (float)Math.Pow(Rules.KeyboardZoomFactor, zoom);
				scalar = Math.Min(Rules.MaxScale, Math.Max(Rules.MinScale, scalar));
				Node.UniformScale = scalar;
				_targetScale = scalar;
			}
		}

		void ZoomByMouseWheel()
		{
			// Runs while easing is unfinished or the wheel moved.
			if(_targetScale != Node.UniformScale || App.Mouse.WheelVelocity != 0)
			{
				if(_focusedShips.Count == 0)
				{
					var oldLoc = _viewport.TransformScreenPointToWorld(App.Mouse.Location);

					// Only the wheel's sign counts, one factor step per frame; positive velocity
					// divides by the factor.
					_targetScale *= (float)Math.Pow(Rules.MouseWheelZoomFactor, -Math.Sign(App.Mouse.WheelVelocity));
					_targetScale = Math.Min(Rules.MaxScale, Math.Max(Rules.MinScale, _targetScale));

					var oldScale = Node.UniformScale;
					// The step is proportional to the remaining gap, so the approach slows as it
					// nears: speed 10, frame 0.016 s, gap 1 moves 0.16.
					Node.UniformScale = Mathx.MoveToward(oldScale, _targetScale, (float)(Rules.MouseWheelZoomSpeed * App.Clock.DeltaTime * Math.Abs(oldScale - _targetScale)));

					// Shifting by the old-minus-new world point keeps the spot under the cursor
					// fixed while zooming.
					var newLoc = _viewport.TransformScreenPointToWorld(App.Mouse.Location);

					if(App.Mouse.IsDisabled == false)
						Node.Location += (oldLoc - newLoc);
				}
				else
				{
					// With ships focused there is no cursor anchoring, leaving position to ship
					// tracking.
					_targetScale *= (float)Math.Pow(Rules.MouseWheelZoomFactor, -Math.Sign(App.Mouse.WheelVelocity));
					_targetScale = Math.Min(Rules.MaxScale, Math.Max(Rules.MinScale, _targetScale));

					var oldScale = Node.UniformScale;
					Node.UniformScale = Mathx.MoveToward(oldScale, _targetScale, (float)(Rules.MouseWheelZoomSpeed * App.Clock.DeltaTime * Math.Abs(oldScale - _targetScale)));
				}
			}
		}

		void PanByMouseDrag(Vector2D worldMouseLoc)
		{
			if(App.Mouse.ButtonIsDown(MouseButton.Middle))
			{
				if(_lastWorldMouseLoc != null)
				{
					ClearFocus();
					var delta = worldMouseLoc - _lastWorldMouseLoc.Value;
					Node.Location -= delta;
				}
				// Stored after the node moved, so the next frame's delta is measured against the
				// shifted view.
				_lastWorldMouseLoc = _viewport.TransformScreenPointToWorld(App.Mouse.Location);
			}
			else
				_lastWorldMouseLoc = null;
		}

		void TrackFocusedShips()
		{
			// Ships that are no longer significant drop out; an empty list stops tracking.
			_focusedShips.RemoveAll(s => s.IsSignificant == false);
			if(_focusedShips.Count == 0)
				return;

			var center = Vector2D.Zero;
			var velo = Vector2D.Zero;
			foreach(var ship in _focusedShips)
			{
				center += ship.Center;
				velo += ship.Physics.PhysicsWrapper.LinearVelocity;
			}
			center /= _focusedShips.Count;
			velo /= _focusedShips.Count;

			// Each axis first moves toward the average center by the average velocity over the
			// root clock's frame time.
			Node.Location = new Vector2D(
				Mathx.ReconcileToward(Node.Location.X, center.X, (float)(velo.X * RootNode.Clock.DeltaTime)),
				Mathx.ReconcileToward(Node.Location.Y, center.Y, (float)(velo.Y * RootNode.Clock.DeltaTime)));

			// Then a time-based fraction of the remaining distance is closed.
			var followFactor = Mathx.SmoothDamp(App.Clock.DeltaTime, Rules.FollowFactor);
			var distanceToCenter = (center - Node.Location).Magnitude;
			var moveAmount = distanceToCenter * followFactor;
			Node.Location = Node.Location.TranslateToward(center, moveAmount);
		}
	}
}
