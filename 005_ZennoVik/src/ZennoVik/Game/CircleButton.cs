/*
 * Draws a circular, clickable overlay button that follows a scene node and keeps roughly a fixed
 * on-screen pixel size. Input and Draw each rebuild the world-space circle from the viewport, so
 * hit testing and rendering use the same shape. Input sets the hover and pressed flags, and Draw
 * uses them to pick a sprite from shared rules data. Size changes, node moves and camera moves
 * mark the render bounds for recomputation. Activation subscribes to the transform events, and
 * deactivation unsubscribes and releases the text renderer.
 */
using System;
using Halfling;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.Scene.Dim2;
using Halfling.Serialization;

namespace ZennoVik.Game
{
    [ReflectiveSerializable(Explicit = true)]
    class CircleButtonRules
    {
        [Serial] public ISprite StateNoneSprite;
        [Serial] public ISprite StateOverSprite;
        [Serial] public ISprite StateDownSprite;
        [Serial] public Color TextColor;
    }
}


namespace ZennoVik.Game.Overlays
{
    class CircleButton : Component
    {
        readonly GameRoot _state;
        readonly DynamicFont _font;

        TextRenderer _tr;

        bool _isOver, _isDown;

        /// <summary>
        /// Read through the app-wide rules on every access, so sprites follow whatever those rules
        /// currently hold.
        /// </summary>
        public CircleButtonRules Rules =>
            ZennoVikApp.Rules.Game.CircleButtons;

        /// <summary>
        /// The requested diameter, in screen pixels, of the circle button. This will be clamped by the component's MinWorldDiameter and MaxWorldDiameter values.
        /// </summary>
        public float ScreenPixelDiameter
        {
            get => p_screenPixelDiameter;
            set
            {
                p_screenPixelDiameter = value;
                SetNeedsReBound();
            }
        } float p_screenPixelDiameter = 64;

        /// <summary>
        /// The minimum world-space diameter of the circle button.
        /// </summary>
        public float MinWorldDiameter
        {
            get => p_minWorldDiameter;
            set
            {
                p_minWorldDiameter = value;
                SetNeedsReBound();
            }
        } float p_minWorldDiameter;

        /// <summary>
        /// The maximum world-space diameter of the circle button.
        /// </summary>
        public float MaxWorldDiameter
        {
            get => p_maxWorldDiameter;
            set
            {
                p_maxWorldDiameter = value;
                SetNeedsReBound();
            }
        } float p_maxWorldDiameter = float.PositiveInfinity;

        public Vector2D NodeOffset { get; set; }

        public string Text { get; set; }


        /// <summary>
        /// Raised from Input when the left button is released over a press that began on this
        /// button.
        /// </summary>
        public EventHandler<EventArgs> Clicked;

        public CircleButton(GameRoot state, DynamicFont font)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));
            if (font == null) throw new ArgumentNullException(nameof(font));
            _state = state;
            _font = font;

            RenderBucket = 70;
        }


        protected override void Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
        {
            Circle worldSpaceCircle = GetWorldSpaceCircle(viewport);

            // A press that starts outside and is dragged in never highlights the button, because
            // the button must already be hovered or the left button must be up. Once hovered,
            // holding the button keeps it hovered while the cursor stays inside.
            _isOver = worldSpaceCircle.Contains(worldMouseLoc) && (_isOver || !App.Mouse.ButtonIsDown(MouseButton.Left));
            if (_isOver)
            {
                // The pressed state latches only while hovered. Leaving the circle clears it in
                // the else branch, so releasing outside cancels the click.
                _isDown = _isDown || App.Mouse.ButtonWasPressed(MouseButton.Left);
                if (_isDown && !App.Mouse.ButtonIsDown(MouseButton.Left))
                {
                    Clicked?.Invoke(this, EventArgs.Empty);
                    _isDown = false;
                }
            }
            else
                _isDown = false;
        }

        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            Circle worldSpaceCircle = GetWorldSpaceCircle(viewport);

            ISprite matToUse;
            if (_isDown)
                matToUse = Rules.StateDownSprite;
            else if (_isOver)
                matToUse = Rules.StateOverSprite;
            else matToUse = Rules.StateNoneSprite;

            App.Graphics.SetToMaterial(matToUse);
            Rect bbox = worldSpaceCircle.BoundingRect;
            var quad = new Quad(bbox, matToUse);
            App.Graphics.Draw(ref quad);

            
            if (!String.IsNullOrEmpty(Text))
            {
                // Created lazily and reused. The text color is read from the rules only here, so a
                // later change to the rules takes effect only after the renderer is recreated.
                if (_tr == null)
                    _tr = new TextRenderer(String.Empty, IntRect.Zero, PerformanceMode.Dynamic)
                    {
                        Font = _font,
                        Clip = false,
                        Color = Rules.TextColor,
                        HAlignment = HAlignment.Center,
                        VAlignment = VAlignment.Center,
                        UseOrthographicTransforms = true,
                        AutoWrap = false
                    };

                _tr.Text = Text;
                // A zero-size rect at the circle's screen-space center, with centered alignment
                // and clipping off, centers the text on that point. The cast to integer
                // coordinates snaps the center to whole pixels.
                _tr.Rect = new IntRect((IntVector2D)viewport.TransformScreenPointFromWorld(worldSpaceCircle.Center), IntVector2D.Zero);
                _tr.Draw();
            }
            else if (_tr != null)
            {
                // Empty text frees the renderer; the next non-empty text recreates it.
                _tr.Dispose();
                _tr = null;
            }
        }

        protected override void OnComponentActivated()
        {
            Node.WorldTransformChanged += OnWorldTransformChanged;
            _state.Camera.Camera.CameraTransformChanged += OnCameraTransformChanged;
        }

        protected override void OnComponentDeactivated()
        {
            // Unsubscribing here stops camera and node moves from touching a deactivated
            // component.
            _state.Camera.Camera.CameraTransformChanged -= OnCameraTransformChanged;
            Node.WorldTransformChanged -= OnWorldTransformChanged;

            if (_tr != null)
            {
                _tr.Dispose();
                _tr = null;
            }
        }

        /// <summary>
        /// Moving the node or camera moves the circle, so the render bounds must be recomputed.
        /// </summary>
        void OnWorldTransformChanged(object sender, EventArgs e) =>
            SetNeedsReBound();
        void OnCameraTransformChanged(object sender, EventArgs e) =>
            SetNeedsReBound();

        protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect) =>
            GetWorldSpaceCircle(viewport).BoundingRect;

        Circle GetWorldSpaceCircle(Viewport viewport)
        {
            // This value is really a diameter: the pixel diameter is converted to a world length,
            // clamped against the diameter limits, and halved only when the circle is built. For
            // example, 64 pixels at 0.5 world units per pixel gives 32, which the defaults of 0
            // and infinity leave unchanged, giving a radius of 16.
            float radius = viewport.TransformScreenVectorToWorld(new Vector2D(ScreenPixelDiameter, 0)).Magnitude;
            radius = Mathx.Clamp(radius, MinWorldDiameter, MaxWorldDiameter);

            Vector2D center = Node.TransformPointToWorld(NodeOffset);
            return new Circle(center, radius / 2);
        }
    }
}
