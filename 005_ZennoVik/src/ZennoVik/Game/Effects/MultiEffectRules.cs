/*
 * Holds a list of effect rules and starts them together through one MultiEffectNode placed in the
 * scene.
 */
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;

namespace ZennoVik.Game.Effects
{
    [ReflectiveSerializable(Explicit = true)]
    internal class MultiEffectRules
    {
        [Serial(Alias = "")]
        public GameEffectRules[] Effects;

        public MultiEffectNode PlayOneShot(
            GameRoot gameRoot,
            Vector2D loc,
            Direction rot,
            Vector2D vel
        )
        {
            var node = new MultiEffectNode(this);
            node.Location = loc;
            node.Rotation = rot;
            // Velocity is assigned only when it is nonzero, leaving the node's own default
            // otherwise.
            if (vel != Vector2D.Zero)
            {
                node.Velocity = vel;
            }
            // The node is attached to the game root before PlayOneShot, and it is returned already
            // playing.
            node.Parent = gameRoot;

            node.PlayOneShot();
            return node;
        }
    }
}
