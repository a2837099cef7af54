/*
 * Camera controller on a scene node. Each Input pass applies keyboard and edge panning, keyboard
 * zoom, mouse-wheel zoom easing toward _targetScale, middle-click focus and middle-drag panning.
 * It then sets the speed and volume of a looping zoom sound from how much the scale changed. Each
 * Update moves the node to follow the average position of the focused targets. Adding to or
 * removing from the focus list subscribes or unsubscribes target events, so cancelled targets
 * leave the list and a ship split can shift focus to a fragment. The _inputing flag marks
 * transform changes made here, so only changes from elsewhere reset _targetScale.
 */
using Halfling;
using static Halfling.App;
using Halfling.Audio;
using Halfling.Collections;
using static Halfling.Extensions;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.DataBinding;
using Halfling.Input;
using Halfling.Pooling;
using Halfling.Scene.Dim2;
using ZennoVik.Ships;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Game.Cameras
{
    class ViewController : Component
    {
        private readonly GameRoot _game;
        /// <summary>
        /// World position of the mouse on the last drag frame; null when no drag pan is active.
        /// </summary>
        private Vector2D? _lastWorldMouseLoc;
        /// <summary>
        /// Scale that the wheel zoom eases toward. ApplyZoom, activation and transform changes from
        /// elsewhere snap it to the current scale.
        /// </summary>
        private float _targetScale;
        /// <summary>
        /// True while this component is changing the node, so OnTransformChanged leaves
        /// _targetScale alone.
        /// </summary>
        private bool _inputing;
        private SoundInstance _zoomSoundInstance;
        /// <summary>
        /// Screen position where the drag-view button went down; null otherwise. It is used to tell
        /// a click from a drag.
        /// </summary>
        private IntVector2D? _middleClickStartLoc;
        private readonly ListDataSource<IViewTarget> _focusedObjects = new ListDataSource<IViewTarget>(false);

        public CameraRules Rules
        {
            get { return ZennoVikApp.Rules.Game.Camera; }
        }

        /// <summary>
        /// Difference between the centre of the game's world view rect and the centre of the GUI's
        /// world view rect. Adding it to a target puts the followed point at the GUI view's centre.
        /// </summary>
        public Vector2D FocusTargetOffset
        {
            get { return _game.WorldViewRect.Center - _game.Gui.GetWorldViewRect().Center; }
        }

        public ViewController(GameRoot game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            InputBucket = 1;
            UpdateBucket = UpdateBuckets.ViewController;
            _game = game;

            // These handlers keep the target event subscriptions in step with the list contents.
            _focusedObjects.DataRangeAdded += OnFocusedShipsAdded;
            _focusedObjects.DataRangeRemoving += OnFocusedRangeRemoving;
        }
        
        public void FocusOn(IEnumerable<IViewTarget> targets, bool append = false, bool playSound = false)
        {            
            if (targets == null)
                throw new ArgumentNullException("targets");

            // Without append the focus set is replaced; targets already in the list are never
            // added twice.
            if (!append)
                _focusedObjects.Clear();

            _focusedObjects.AddRange(targets.Where(t => !_focusedObjects.Contains(t)));
            if (playSound)
                App.Audio.Play(ZennoVikApp.Rules.Game.GameGui.ShipFocusSound, AudioGroups.Interface);
        }

        public void FocusOn(IViewTarget target, bool append = false, bool playSound = false)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            if (!append)
                _focusedObjects.Clear();

            if (!_focusedObjects.Contains(target))
                _focusedObjects.Add(target);
            if (playSound)
                App.Audio.Play(ZennoVikApp.Rules.Game.GameGui.ShipFocusSound, AudioGroups.Interface);
        }

        public void ZoomOutToFit(Vector2D size)
        {
            Rect worldView = _game.Gui.GetWorldViewRect();
            // The scale at which size fills the view on its tighter axis. For example, a size of
            // (2000, 1000) with a 1000x500 view at scale 2 gives 2000/500 = 4 and 1000/250 = 4, so
            // 4. Here _targetScale can only rise.
            float zoom = Math.Max(size.Y / (worldView.Size.Y / Node.UniformScale), size.X / (worldView.Size.X / Node.UniformScale));
            _targetScale = Math.Max(_targetScale, zoom);
        }

        public void ZoomInToFit(Vector2D size)
        {
            Rect worldView = _game.Gui.GetWorldViewRect();
            float zoom = Math.Max(size.Y / (worldView.Size.Y / Node.UniformScale), size.X / (worldView.Size.X / Node.UniformScale));
            // Same ratio as ZoomOutToFit, but here _targetScale can only fall.
            _targetScale = Math.Min(_targetScale, zoom);
        }

        public void ZoomToFit(Vector2D size)
        {
            Rect worldView = _game.Gui.GetWorldViewRect();
            _targetScale = Math.Max(size.Y / (worldView.Size.Y / Node.UniformScale), size.X / (worldView.Size.X / Node.UniformScale));
        }

        public void ClearFocus()
        {
            _focusedObjects.Clear();
        }

        protected override void OnComponentActivated()
        {
            Node.LocalTransformChanged += OnTransformChanged;
            // Starting with the target equal to the current scale keeps the wheel easing from
            // moving on activation.
            _targetScale = Node.UniformScale;            
            // The loop starts once here; Input sets its speed and volume every pass.
            _zoomSoundInstance = App.Audio.Play(Rules.ZoomClickSound.Sound, AudioGroups.Interface, 0, Rules.ZoomClickSound.SpeedRange.Max, loop: true);
        }

        protected override void OnComponentDeactivated()
        {
            Node.LocalTransformChanged -= OnTransformChanged;
            _zoomSoundInstance.Stop();
            _zoomSoundInstance = null;
        }

        private void OnTransformChanged(object sender, EventArgs e)
        {
            // A scale change from outside input handling becomes the new target, so the wheel
            // easing does not pull it back.
            if (!_inputing)
                _targetScale = Node.UniformScale;
        }

        protected override void Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
        {
            float prevscale = Node.UniformScale;

            _inputing = true;
            ApplyPan(GetTotalPan());
            ApplyZoom(GetTotalZoom());                        
            ZoomByMouseWheel();
            FocusWithMiddleMouseButton();
	        PanByMouseDrag();
            _inputing = false;

            float nowscale = Node.UniformScale;
            // A square root of the absolute scale change this frame; it is 0 when the scale did
            // not change, so the volume is 0.
            float scaledelta = (float)Math.Sqrt(Math.Abs(nowscale - prevscale));
            _zoomSoundInstance.Speed = Rules.ZoomClickSound.SpeedRange.Max * (float)Math.Pow(nowscale, 0.1);
            // Volume grows with the scale change per second relative to the squared wheel zoom
            // speed, is divided by the playback speed and is then clamped to 0..1.
            _zoomSoundInstance.Volume = Rules.ZoomClickSound.VolumeRange.Max * (scaledelta / App.Clock.DeltaTime / Rules.MouseWheelZoomSpeed.Squared()) / _zoomSoundInstance.Speed;
            _zoomSoundInstance.Volume = _zoomSoundInstance.Volume.Clamp01(); 
        }

        protected override void Update(SceneRoot root)
        {
            _inputing = true;
            TrackFocusedShips();
            _inputing = false;
        }

        /// <summary>
        /// Each held pan key adds speed times DeltaTime on its axis, and opposite keys cancel. Edge
        /// panning only runs while the window has focus.
        /// </summary>
        private Vector2D GetTotalPan()
        {
            Vector2D pan = Vector2D.Zero;

            if (Inputs.PanLeft)
                pan.X -= Settings.KeyboardPanSpeed * App.Clock.DeltaTime;

            if (Inputs.PanRight)
                pan.X += Settings.KeyboardPanSpeed * App.Clock.DeltaTime;

            if (Inputs.PanUp)
                pan.Y -= Settings.KeyboardPanSpeed * App.Clock.DeltaTime;

            if (Inputs.PanDown)
                pan.Y += Settings.KeyboardPanSpeed * App.Clock.DeltaTime;

            if (App.Window.IsFocused)
            {                
                switch (Settings.EdgePanMode)
                {
                    case EdgePanMode.EightWay:
                        {
                            // Eight-way mode: each border strip of MousePanBorderThickness pixels
                            // pans along its own axis, so corners pan diagonally.
                            if (App.Mouse.Location.X < Rules.MousePanBorderThickness)
                                pan.X -= Settings.EdgePanSpeed * App.Clock.DeltaTime;
                            if (App.Mouse.Location.X >= App.Window.Size.X - Rules.MousePanBorderThickness)
                                pan.X += Settings.EdgePanSpeed * App.Clock.DeltaTime;

                            if (App.Mouse.Location.Y < Rules.MousePanBorderThickness)
                                pan.Y -= Settings.EdgePanSpeed * App.Clock.DeltaTime;
                            if (App.Mouse.Location.Y >= App.Window.Size.Y - Rules.MousePanBorderThickness)
                                pan.Y += Settings.EdgePanSpeed * App.Clock.DeltaTime;
                            break;
                        }
                    case EdgePanMode.Analog:                                            
                        {
                            IntRect screen = new IntRect(IntVector2D.Zero, App.Window.Size);
                            if (!screen.Inflate(-1,-1).Contains(App.Mouse.Location)) // Use 1 pixel as deadzone to be safe
                            {
                                // Analog mode pans along the direction from the screen centre to
                                // the cursor. For example, in a 1920x1080 window, a cursor at x =
                                // 0 on the centre line pans straight left.
                                Direction panDir = screen.IntCenter.DirectionTo(App.Mouse.Location);
                                pan += Vector2D.FromAngle(panDir) * Settings.EdgePanSpeed * App.Clock.DeltaTime;                                
                            }
                            break;
                        }
                }                
            }

            return pan;
        }

        private static float GetTotalZoom()
        {
            float zoom = 0;

            // Pressing zoom out and zoom in together gives 0.
            if (Inputs.ZoomOut)
                zoom += App.Clock.DeltaTime;
            if (Inputs.ZoomIn)
                zoom -= App.Clock.DeltaTime;

            return zoom;
        }

        private void ApplyPan(Vector2D pan)
        {
            if (pan != Vector2D.Zero)
            {
                // Any manual pan drops the focus, so tracking does not pull the camera back.
                ClearFocus();
                // The pan is moved from the node's own frame into its parent's frame, the frame
                // Location uses.
                pan = ParentNode.TransformVectorFrom(pan, Node);
                Node.Location += pan;
            }
        }

        private void ApplyZoom(float zoom)
        {
            if (zoom != 0)
            {
                float scale = Node.UniformScale;
                // Exponential per second: holding the key for one second multiplies the scale by
                // KeyboardZoomSpeed squared. For example, a speed of 1.5 gives ×2.25.
                scale *= (float)Math.Pow(Settings.KeyboardZoomSpeed.Squared(), zoom);
                scale = scale.Clamp(Rules.MinScale, Rules.MaxScale);
                Node.UniformScale = scale;
                // Syncing the target stops the wheel easing from undoing the keyboard zoom.
                _targetScale = scale;
            }
        }

        private void ZoomByMouseWheel()
        {
            float zoomInput = (float)Inputs.WheelZoom;

            // Runs while the easing has not finished or the wheel moved.
            if (_targetScale != Node.UniformScale || zoomInput != 0)
            {
                // Zoom is anchored at the cursor only when nothing is focused, world mouse input
                // is on and the setting allows it; otherwise it is anchored at the offset view
                // centre.
                bool zoomOnMouse = Inputs.WorldMouseInputEnabled && _focusedObjects.Count == 0 && Settings.MouseWheelZoomAtCursor;
                Vector2D oldWorldLoc = zoomOnMouse ? _game.Viewport.TransformScreenPointToWorld(App.Mouse.Location) : Node.WorldLocation - FocusTargetOffset;

                // Only the sign of the wheel input matters: one step multiplies the target by
                // speed squared or by its inverse, and no input leaves it unchanged.
                _targetScale *= (float)Math.Pow(Settings.MouseWheelZoomSpeed.Squared(), -Math.Sign(zoomInput));
                _targetScale = _targetScale.Clamp(Rules.MinScale, Rules.MaxScale);

                float prevscale = Node.UniformScale;
                // The step is proportional to the remaining gap, so the approach slows as it nears
                // the target. For example, a gap of 1 with rate × speed² = 10 and DeltaTime 0.016
                // steps 0.16.
                Node.UniformScale = prevscale.MoveToward(_targetScale, Rules.MouseWheelZoomSpeed * Settings.MouseWheelZoomSpeed.Squared() * App.Clock.DeltaTime * Math.Abs(prevscale - _targetScale));
                    
                Vector2D newWorldLoc = zoomOnMouse ? _game.Viewport.TransformScreenPointToWorld(App.Mouse.Location) : Node.WorldLocation - FocusTargetOffset;
                // Shifting by the anchor's drift keeps the anchor point fixed on screen.
                Node.Location += oldWorldLoc - newWorldLoc;
            }
        }

        private void FocusWithMiddleMouseButton()
        {
            if (Inputs.DragView.WasPressed)
            {
                _middleClickStartLoc = App.Mouse.Location;
            }
            else if (Inputs.DragView.WasReleased && !HasMiddleDragged())
            {
                Ship shipUnderMouse = _game.PlayerInput.GetShipUnderCursor();
                if (shipUnderMouse != null)
                    FocusOn(shipUnderMouse, Inputs.AppendFocus, true);
                else
                    FocusOn(new FixedPointViewTarget(_game.Camera, _game.WorldMouseLoc), false, true);

                _middleClickStartLoc = null;
            }
            else if (!Inputs.DragView)
            {
                _middleClickStartLoc = null;
            }
        }

        private void PanByMouseDrag()
        {
            // Drag panning starts only after the drag threshold; its first frame just records the
            // mouse position.
            if (Inputs.DragView && HasMiddleDragged())
            {
                if (_lastWorldMouseLoc != null)
                {
                    ClearFocus();
                    Vector2D newWorldMouseLoc = _game.Viewport.TransformScreenPointToWorld(App.Mouse.Location);
                    Vector2D displacement = newWorldMouseLoc - _lastWorldMouseLoc.Value;
                    // Moving opposite to the mouse's world displacement keeps the grabbed world
                    // point under the cursor.
                    Node.Location -= displacement;                        
                }
                _lastWorldMouseLoc = _game.Viewport.TransformScreenPointToWorld(App.Mouse.Location);
            }
            else
            {
                _lastWorldMouseLoc = null;
            }
        }

        private bool HasMiddleDragged()
        {
            if (_middleClickStartLoc == null)
                return false;

            float distanceSquared = _middleClickStartLoc.Value.DistanceSquaredTo(App.Mouse.Location);
            // The threshold is 4 pixels times the UI scale, compared squared. For example, a UI
            // scale of 1.5 gives 6² = 36.
            return distanceSquared > (4f * GuiRoot.GlobalUIScale).Squared();
        }

        private void TrackFocusedShips()
        {
            // Targets that stopped existing are dropped first; an empty list leaves the camera
            // where it is.
            _focusedObjects.RemoveAll(s => !s.Exists);
            if (_focusedObjects.Count == 0)
                return;

            // Compute average loc and vel
            Vector2D loc = Vector2D.Zero;
            Vector2D vel = Vector2D.Zero;
            foreach (IViewTarget target in _focusedObjects)
            {
                loc += target.WorldCenter;
                vel += target.LinearVelocity;
            }
            Vector2D targetLoc = loc / _focusedObjects.Count;
            Vector2D targetVel = vel / _focusedObjects.Count;
            
            // Reconcile to position. Note that reconcile is usually unstable because it can exceed and overshoot, stable enough for now.
            targetLoc += FocusTargetOffset;
            Node.Location = new Vector2D(
                Node.Location.X.ReconcileToward(targetLoc.X, targetVel.X * RootNode.Clock.DeltaTime),
                Node.Location.Y.ReconcileToward(targetLoc.Y, targetVel.Y * RootNode.Clock.DeltaTime));
            
            // Translate towards to account for error in the reconcile position
            float followAmount = Mathx.SmoothDamp(App.Clock.DeltaTime, Rules.FollowFactor);
            float distance = (targetLoc - Node.Location).Magnitude * followAmount;
            Node.Location = Node.Location.TranslateToward(targetLoc, distance);
        }

        private void OnFocusedShipsAdded(object sender, DataRangeEventArgs e)
        {
            for (int i = 0; i < e.Count; i++)
            {
                // Indexes from StartIndex, reading the items that were just added.
                IViewTarget newObj = _focusedObjects[i + e.StartIndex];
                newObj.FocusCanceled += OnFocusTargetCanceled;

                Ship newShip = newObj as Ship;
                if (newShip != null)
                    newShip.StructureContiguity.ShipSplit += OnFocusedShipSplit;
            }
        }

        private void OnFocusedRangeRemoving(object sender, DataRangeEventArgs e)
        {
            for (int i = 0; i < e.Count; i++)
            {
                // The removing event comes before removal, so the items can still be read at their
                // indexes.
                IViewTarget removingObj = _focusedObjects[i + e.StartIndex];
                removingObj.FocusCanceled -= OnFocusTargetCanceled;

                Ship removingShip = removingObj as Ship;
                if (removingShip != null)
                    removingShip.StructureContiguity.ShipSplit -= OnFocusedShipSplit;
            }
        }

        private void OnFocusTargetCanceled(IViewTarget target)
        {
            _focusedObjects.Remove(target);
        }

        void OnFocusedShipSplit(Ship originalShip, Ship newShip)
        {
            // Focus moves to the new fragment only if the original ship is not significant and the
            // fragment is significant or heavier; a significant original stays focused.
            if (
                !originalShip.IsSignificant &&
                (newShip.IsSignificant || newShip.Parts.Mass > originalShip.Parts.Mass))
            {
                _focusedObjects.Remove(originalShip);
                _focusedObjects.Add(newShip);
            }
        }        
    }
}
