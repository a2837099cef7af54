/*
 * Constructors for the scene's event-argument types; each only stores its arguments into
 * properties that handlers read, such as the viewport, camera, scene root, or the node, component
 * or collision pair involved.
 */
using Halfling.Geometry;
using System;

namespace Halfling.Scene.Dim2
{
    public partial class DrawEventArgs : EventArgs
    {
        /// <summary>
        /// The view rectangle here is a RotRect, whereas component Draw methods receive a plain
        /// Rect.
        /// </summary>
        public DrawEventArgs(Viewport viewport, Camera camera, SceneRoot root, RotRect viewRect)
        {
            this.Viewport = viewport;
            this.Camera = camera;
            Root = root;
            ViewRect = viewRect;
        }
    }

    public partial class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(SceneRoot root)
        {
            Root = root;
        }
    }

    public partial class FixedUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Hands handlers the FixedUpdater together with the scene root.
        /// </summary>
        public FixedUpdateEventArgs(Halfling.Timing.FixedUpdater fixedUpdater, SceneRoot root)
        {
            FixedUpdater = fixedUpdater;
            Root = root;
        }
    }

    public partial class InputEventArgs : EventArgs
    {
        /// <summary>
        /// The caller supplies the mouse location already in world coordinates.
        /// </summary>
        public InputEventArgs(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
        {
            WorldMouseLocation = worldMouseLoc;
            this.Viewport = viewport;
            Root = root;
        }
    }

    public partial class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(Node node)
        {
            this.Node = node;
        }
    }

    public partial class ComponentEventArgs : EventArgs
    {
        public ComponentEventArgs(Component component)
        {
            this.Component = component;
        }
    }

    public partial class CollisionEventArgs : EventArgs
    {
        /// <summary>
        /// Holds both sides of a collision: the Collider and the Collidee.
        /// </summary>
        public CollisionEventArgs(Collider collider, Collidee collidee)
        {
            this.Collider = collider;
            this.Collidee = collidee;
        }
    }
}
