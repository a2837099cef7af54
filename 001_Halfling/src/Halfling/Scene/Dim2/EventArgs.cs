/*
 * Defines the argument objects handed to scene event handlers for drawing, per-frame updates,
 * fixed-step updates, input, node and component notifications, and collisions. Each class stores
 * the values given to its constructor in read-only properties. Nothing else sets them, so handlers
 * see the same values the event was raised with.
 */
using System;

using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    public class DrawEventArgs : EventArgs
    {
        public Viewport Viewport { get; private set; }
        public Camera Camera { get; private set; }
        public SceneRoot Root { get; private set; }
        public Rect ViewRect { get; private set; }
        /// <summary>
        /// Arguments are stored as given, with no null checks or copying, so a null argument shows
        /// up as a null property.
        /// </summary>
        public DrawEventArgs(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            Viewport = viewport;
            Camera = camera;
            Root = root;
            ViewRect = viewRect;
        }
    }

    public class UpdateEventArgs : EventArgs
    {
        public SceneRoot Root { get; private set; }
        public UpdateEventArgs(SceneRoot root)
        {
            Root = root;
        }
    }

    public class FixedUpdateEventArgs : EventArgs
    {
        public FixedUpdater FixedUpdater { get; private set; }
        public SceneRoot Root { get; private set; }

        /// <summary>
        /// Carries the FixedUpdater next to the root so fixed-step handlers can read its state.
        /// </summary>
        public FixedUpdateEventArgs(FixedUpdater fixedUpdater, SceneRoot root)
        {
            FixedUpdater = fixedUpdater;
            Root = root;
        }
    }

    public class InputEventArgs : EventArgs
    {
        public Vector2D WorldMouseLocation { get; private set; }
        public Viewport Viewport {get;private set;}
        public SceneRoot Root { get; private set; }
        /// <summary>
        /// No coordinate conversion happens here; the caller must already supply the location in
        /// world space.
        /// </summary>
        public InputEventArgs(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
        {
            WorldMouseLocation = worldMouseLoc;
            Viewport = viewport;
            Root = root;
        }
    }

    public class NodeEventArgs : EventArgs
    {
        public Node Node { get; private set; }
        public NodeEventArgs(Node node)
        {
            Node = node;
        }
    }

    public class ComponentEventArgs : EventArgs
    {
        public Component Component {get; private set;}
        public ComponentEventArgs(Component component)
        {
            Component = component;
        }
    }

    public class CollisionEventArgs : EventArgs
    {
        public Collider Collider {get;private set;}
        public Collidee Collidee{ get; private set; }
        /// <summary>
        /// The two parties are stored in separate properties, so handlers depend on the caller
        /// passing them in this order.
        /// </summary>
        public CollisionEventArgs(Collider collider, Collidee collidee)
        {
            Collider = collider;
            Collidee = collidee;
        }
    }
}
