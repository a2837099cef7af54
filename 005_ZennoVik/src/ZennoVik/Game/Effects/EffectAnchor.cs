/*
 * Keeps an effect node pinned to a ship part. Each position update converts the part's location
 * plus an offset through the ship's transform and sets the node's location and rotation. It also
 * copies the ship body's velocity at that point into the effect parameters and feeds in the part's
 * effect factor as intensity. The update runs once immediately on attach, so the node starts in
 * place.
 */
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game.Effects
{
    internal class EffectAnchor : Component
    {
        private readonly PartComponent _partComponent;

        private MultiEffectNode _node;

        public Vector2D LocationOffset { get; set; }
        public Angle RotationOffset { get; set; }

        public EffectAnchor(
            PartComponent partComponent
        )
        {
            _partComponent = partComponent;
            UpdateBucket = UpdateBuckets.EffectPositionUpdate;
        }

        protected override void OnComponentAttached(Node node)
        {
            // The cast throws unless the component is attached to a MultiEffectNode.
            _node = (MultiEffectNode)node;
            Update(RootNode);
        }

        protected override void Update(SceneRoot root)
        {
            var ship = _partComponent.Ship;
            // Without a ship in a game, the node keeps its last placement and parameters.
            if (ship?.Game is not null)
            {
                var mat = ship.LocalTransform;
                var effectLoc = mat.Transform(
                    _partComponent.Location + LocationOffset
                );
                _node.Location = effectLoc;
                _node.Parameters.InheritVelocity = (Vector2D)ship.Physics.Body.GetLinearVelocityFromWorldPoint((Microsoft.Xna.Framework.Vector2)effectLoc);
                _node.Rotation = (Direction)((float)ship.Rotation + (float)_partComponent.Rotation + (float)RotationOffset);

                float intensity = _partComponent.EffectFactor;
                // Factors below 0.025 become exactly zero; for example, 0.02 yields intensity 0.
                _node.Parameters.Intensity = intensity >= 0.025 ? intensity : 0;
            }
        }
    }
}
