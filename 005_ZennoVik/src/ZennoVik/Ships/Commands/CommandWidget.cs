/*
 * Base class for a draggable, right-clickable on-screen handle tied to one Command. Each frame,
 * Input turns the mouse state into hover and press flags, clones the command into
 * AdjustmentCommand when a drag starts and passes drag motion to the subclass through OnDragging.
 * It queues a Replace on release, or a Remove when OnRightClick asks for deletion. Draw shows the
 * sprite for the current state, and subclasses supply the world position and rotation derived from
 * origin.
 */
namespace ZennoVik.Ships.Commands
{
    using System;
    using System.Collections.Generic;
    using Halfling;
    using Halfling.Collections;
    using Halfling.Geometry;
    using Halfling.Graphics;
    using Halfling.Input;

    internal abstract class CommandWidget
    {
        protected abstract Vector2D GetWorldLocation(Vector2D origin);
        protected abstract Direction GetWorldRotation(Vector2D origin);
        protected abstract void OnDragging(Vector2D origin, Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc);

        public CommandWidgetRules Rules { get; private set; }
        public Command Command { get; private set; }

        /// <summary>
        /// Hover and press flags from the last Input call. They choose the sprite, so the hit
        /// rectangle in Input is sized from the previous frame's sprite.
        /// </summary>
        private bool _isOver;
        private bool _isDown;
        /// <summary>
        /// World mouse position at the press that started the current drag.
        /// </summary>
        private Vector2D _startWorldMouseLoc;

        /// <summary>
        /// Initializes a new instance of <see cref="CommandWidget"/>.
        /// </summary>
        protected CommandWidget(CommandWidgetRules rules, Command command)
        {
            if (rules == null)
                throw new ArgumentNullException("rules");

            if (command == null)
                throw new ArgumentNullException("command");

            Rules = rules;
            Command = command;
        }

        /// <summary>
        /// Handles widget input.
        /// </summary>
        /// <param name="pixelToWorldScale"></param>
        /// <param name="origin"></param>
        /// <param name="worldMouseLoc"></param>
        /// <param name="toCommit"></param>
        /// <returns></returns>
        public bool Input(float pixelToWorldScale, Vector2D origin, Vector2D worldMouseLoc, ICollection<Pair<Command, CommandUpdateType>> toCommit)
        {
            if (toCommit == null)
                throw new ArgumentNullException("toCommit");

            Rect localRect = GetUnrotatedRect(GetSprite().Size, pixelToWorldScale, origin);
            // Turns the mouse back by the widget's rotation about the rectangle's center, so an
            // axis-aligned containment test works on a rotated widget.
            Vector2D locMouseLoc = worldMouseLoc.RotateAround(localRect.Center, -(float)GetWorldRotation(origin));

            _isOver = localRect.Contains(locMouseLoc) && !App.Mouse.ButtonIsDown(MouseButton.Left);
            // A press starts only with a left click inside the rectangle. It then lasts while the
            // button stays down, even if the mouse leaves the rectangle.
            _isDown = (App.Mouse.ButtonIsDown(MouseButton.Left) && _isDown) || (App.Mouse.ButtonWasPressed(MouseButton.Left) && localRect.Contains(locMouseLoc));

            if (_isDown)
            {
                // On the press frame the command is cloned so that dragging edits the copy, and
                // the start point is stored. Later frames report the drag.
                if (App.Mouse.ButtonWasPressed(MouseButton.Left))
                {
                    Command.AdjustmentCommand = Command.Clone();
                    _startWorldMouseLoc = worldMouseLoc;
                }
                else
                    OnDragging(origin, _startWorldMouseLoc, worldMouseLoc);
            }
            else if (Command.AdjustmentCommand != null)
            {
                // On the frame the button goes up, _isDown is already false, so this branch
                // commits the adjusted copy as a Replace. If the button is up without a release
                // this frame, the copy is dropped uncommitted.
                if (!App.Mouse.ButtonIsDown(MouseButton.Left))
                {
                    if (App.Mouse.ButtonWasReleased(MouseButton.Left))
                        toCommit.Add(new Pair<Command, CommandUpdateType>(Command.AdjustmentCommand, CommandUpdateType.Replace));

                    Command.AdjustmentCommand = null;
                }
            }

            if (_isOver)
            {
                if (App.Mouse.ButtonWasPressed(MouseButton.Right))
                {
                    bool delete;
                    OnRightClick(origin, worldMouseLoc, out delete);
                    if (delete)
                        toCommit.Add(new Pair<Command, CommandUpdateType>(Command, CommandUpdateType.Remove));
                }
            }

            return _isOver || _isDown;
        }

        /// <summary>
        /// Draws the widget.
        /// </summary>
        /// <param name="pixelToWorldScale"></param>
        /// <param name="origin"></param>
        public void Draw(float pixelToWorldScale, Vector2D origin)
        {
            ISprite sprite = GetSprite();
            Rect localRect = GetUnrotatedRect(sprite.Size, pixelToWorldScale, origin);
            // The sprite is later cast to IMaterial, so each state sprite must also be a material
            // or an InvalidCastException is thrown.
            Quad quad = new Quad(localRect, (float)GetWorldRotation(origin), sprite);

            App.Renderer.SetToMaterial((IMaterial)sprite);
            App.Renderer.Draw(ref quad);
        }

        private ISprite GetSprite()
        {
            if (_isDown)
                return Rules.StateDownSprite;
            else if (_isOver)
                return Rules.StateOverSprite;
            else
                return Rules.StateNoneSprite;
        }

        private Rect GetUnrotatedRect(Vector2D size, float pixelToWorldScale, Vector2D origin)
        {
            // Converts the sprite's pixel size into world units.
            size *= pixelToWorldScale;

            float rotation = (float)GetWorldRotation(origin);

            Vector2D localCenterOff = Rules.PixelOffset;

            // A zero MaxWorldSize disables clamping. Otherwise each axis is capped and PixelOffset
            // shrinks by the same ratio; for example, a 4 x 2 size with a 2 x 2 cap halves only
            // the X offset, so (10, 6) becomes (5, 6).
            if (Rules.MaxWorldSize != Vector2D.Zero)
            {
                Vector2D oldSize = size;

                size.X = Math.Min(size.X, Rules.MaxWorldSize.X);
                size.Y = Math.Min(size.Y, Rules.MaxWorldSize.Y);

                localCenterOff.X *= size.X / oldSize.X;
                localCenterOff.Y *= size.Y / oldSize.Y;
            }

            // The offset is rotated with the widget, converted from pixels to world units and
            // added to the subclass's world location to give the rectangle's center.
            Vector2D worldCenterOff = localCenterOff.Rotate(rotation) * pixelToWorldScale;

            Rect localRect = new Rect(Vector2D.Zero, size);
            localRect.Center = GetWorldLocation(origin) + worldCenterOff;
            return localRect;
        }

        /// <summary>
        /// By default the command is kept. Subclasses set delete to true to make Input queue a
        /// Remove.
        /// </summary>
        protected virtual void OnRightClick(Vector2D origin, Vector2D worldMouseLoc, out bool delete)
        {
            delete = false;
        }
    }
}
