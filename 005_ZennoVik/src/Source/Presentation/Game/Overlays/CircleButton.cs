/*
 * Draws a clickable circle with a fixed on-screen pixel diameter, clamped to world-space limits
 * and centred on an offset from its node, with optional centred text. Input tracks hover and press
 * state and raises Clicked when the left button is released over the circle after a press there.
 * Draw picks the down, over or normal sprite from that state. The circle is recomputed from the
 * viewport on each call. Changes to the size limits, the node transform or the camera transform
 * call SetNeedsReBound.
 */
namespace ZennoVik.Game.Overlays
{
	using System;
	using Halfling;
	using Halfling.Input;
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Halfling.Graphics.Text;
	using Halfling.Scene.Dim2;

	class CircleButton : Component
	{
		readonly GameState _state;
		readonly DynamicFont _font;

		TextRenderer _tr;

		float _screenPixelDiameter = 64;
		float _maxWorldDiameter = float.PositiveInfinity;

		public CircleButtonRules Rules { get { return ZennoVikApp.Rules.Game.CircleButtons; } }
		public float ScreenPixelDiameter {
			get { return _screenPixelDiameter; }
			set {
				_screenPixelDiameter = value;
				SetNeedsReBound();
			}
		}
		float _minWorldDiameter;
		public float MinWorldDiameter
		{
			get { return _minWorldDiameter; }
			set {
				_minWorldDiameter = value;
				SetNeedsReBound();
			}
		}
		public float MaxWorldDiameter
		{
			get { return _maxWorldDiameter; }
			set {
				_maxWorldDiameter = value;
				SetNeedsReBound();
			}
		}
		public Vector2D NodeOffset { get; set; }
		public string Text { get; set; }

		bool _isOver;
		bool _isDown;
		public EventHandler<EventArgs> Clicked;

		public CircleButton(GameState state, DynamicFont font)
		{
			if(state == null)
				throw new ArgumentNullException("state");
			if(font == null)
				throw new ArgumentNullException("font");

			_state = state;
			_font = font;

			RenderBucket = 70;
		}

		protected override void Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
		{
			var circle = GetWorldSpaceCircle(viewport);
			// Hover can begin only while the left button is up, so a press dragged onto the button
			// does not highlight it. Once hovering, the state holds while the cursor stays inside.
			_isOver = circle.Contains(worldMouseLoc)
				&& (_isOver || App.Mouse.ButtonIsDown(MouseButton.Left) == false);

			if(_isOver)
			{
				// A press is latched on the frame the button goes down while hovering. A later
				// release while still over the circle fires Clicked, and leaving the circle
				// cancels the press.
				_isDown = _isDown || App.Mouse.ButtonWasPressed(MouseButton.Left);
				if(_isDown && (App.Mouse.ButtonIsDown(MouseButton.Left) == false))
				{
					InvokeClicked();
					_isDown = false;
				}
			}
			else
			{
				_isDown = false;
			}
		}

		protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			var circle = GetWorldSpaceCircle(viewport);
			var sprite = _isDown
				? Rules.StateDownSprite
				: _isOver
					? Rules.StateOverSprite
					: Rules.StateNoneSprite;
			App.Renderer.SetToMaterial(sprite);
			var rect = circle.BoundingRect;
			var quad = new Quad(rect, sprite);
			App.Renderer.Draw(ref quad);

			if(string.IsNullOrEmpty(Text) == false)
			{
				// The text renderer is created on first use and disposed when the text becomes
				// empty or the component deactivates.
				if(_tr == null)
				{
					_tr = new TextRenderer("", IntRect.Zero)
					{
						Font = _font,
						Clip = false,
						Color = Rules.TextColor,
						HAlignment = HAlignment.Center,
						VAlignment = VAlignment.Center,
						UseOrthographicTransforms = true,
						AutoWrap = false,
					};
				}
				_tr.Text = Text;
				// The text rect is zero-sized at the circle centre in screen pixels, relying on
				// centre alignment and no clipping.
				_tr.Rect = new IntRect((IntVector2D)viewport.TransformScreenPointFromWorld(circle.Center), IntVector2D.Zero);
				_tr.Draw();
			}
			else
			{
				if(_tr != null)
				{
					_tr.Dispose();
					_tr = null;
				}
			}
		}

		protected override void OnComponentActivated()
		{
			Node.WorldTransformChanged += OnWorldTransformChanged;
			_state.Camera.Camera.CameraTransformChanged += OnCameraTransformChanged;
		}

		protected override void OnComponentDeactivated()
		{
			_state.Camera.Camera.CameraTransformChanged -= OnCameraTransformChanged;
			Node.WorldTransformChanged -= OnWorldTransformChanged;
			if(_tr != null)
			{
				_tr.Dispose();
				_tr = null;
			}
		}

		void OnWorldTransformChanged(object sender, EventArgs e)
		{
			SetNeedsReBound();
		}

		void OnCameraTransformChanged(object sender, EventArgs e)
		{
			SetNeedsReBound();
		}

		protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			return GetWorldSpaceCircle(viewport).BoundingRect;
		}

		Circle GetWorldSpaceCircle(Viewport viewport)
		{
			// The diameter is the world length of a screen vector ScreenPixelDiameter wide. For
			// example, 64 pixels at 0.1 world units per pixel gives 6.4 before clamping.
			var diameter = viewport.TransformScreenVectorToWorld(new Vector2D(ScreenPixelDiameter, 0)).Magnitude;
			diameter = Mathx.Clamp(diameter, MinWorldDiameter, MaxWorldDiameter);
			var center = Node.TransformPointToWorld(NodeOffset);
			return new Circle(center, diameter/2);
		}

		void InvokeClicked()
		{
			if(Clicked != null)
				Clicked(this, EventArgs.Empty);
		}
	}
}
