/*
 * Draws one sprite for a part on one render layer as a single atlas primitive. PartSpriteRules
 * supplies the sprite, the layer, a UV-rotation flag and an optional trigger name. PartSprite
 * creates the primitive on attach and disposes it on detach. It rebuilds the quad data in full
 * whenever the location, rotation or animation start time changes.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;
using ZennoVik.Ships.Rendering;
using Halfling.Serialization;
using Microsoft.Xna.Framework;
using Vector2D = Halfling.Geometry.Vector2D;

namespace ZennoVik.Ships.Parts.Graphics
{
    /// <summary>
    /// Attach to the Part node to renders a single sprite on a single render layer
    /// </summary>
    internal class PartSprite : ChainablePartComponent
    {
        public PartSpriteRules Rules { get; private set; }

        private ManagedPrimitive<AtlasQuad> _mp;
        /// <summary>
        /// Stays 0 unless RandomUVRotation is set. It is picked once per component, so the sprite
        /// keeps the same UV rotation every time the quad is rebuilt.
        /// </summary>
        private readonly int _randomUVRotation;
        private float _animStartTime;

        public PartSprite(Part part, PartSpriteRules rules)
            : base(part, rules)
        {
            Rules = rules;

            if (rules.RandomUVRotation == true)
            {
                _randomUVRotation = App.Rand.Int32(0, 3);
            }

            // The start time is derived from the root node's clock, which is null when the part
            // has no root node.
            _animStartTime = (float)rules.AtlasSprite.GetAnimationStartTime(part.RootNode?.Clock);
            // The trigger must name a component implementing IPartComponentTrigger; each Triggered
            // event restarts the animation.
            if (rules.ResetAnimationTrigger != null)
                ((IPartComponentTrigger)part.Components[rules.ResetAnimationTrigger]).Triggered += OnResetAnimation;
        }

        public override void OnPartAttached()
        {
            _mp = Ship.Renderer.GetLayerQuads(Rules.Layer).CreatePrimitive(MakeQuad());
        }

        public override void OnPartDetaching()
        {
            if (_mp != null)
            {
                _mp.Dispose();
                _mp = null;
            }
        }

        protected override void OnLocationChanged()
        {
            if (_mp != null)
                _mp.Data = MakeQuad();
        }

        protected override void OnRotationChanged()
        {
            if (_mp != null)
                _mp.Data = MakeQuad();
        }

        private void OnResetAnimation(object sender, EventArgs e)
        {
            // Restarts the animation at the clock's current time. This needs a root node whose
            // clock is a Clock.
            _animStartTime = (float)((Clock)Part.RootNode.Clock).Time;
            if (_mp != null)
                _mp.Data = MakeQuad();
        }

        /// <summary>
        /// The primitive's data is replaced with a freshly built AtlasQuad on each change rather
        /// than modified.
        /// </summary>
        private AtlasQuad MakeQuad()
        {
            var sprite = Rules.AtlasSprite;
            var size = sprite.Size;
            // Example: a 32x16 sprite with zero offset at Location (100, 50) gives a rect starting
            // at (84, 42) with size 32x16.
            var rect = new Rect(Location - size/2 + sprite.Offset, size);
            var quad = new AtlasQuad(rect, (float)Rotation, _animStartTime, sprite, _randomUVRotation);
            return quad;
        }
    }
    
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType( TypeName = "Sprite" )]
    internal class PartSpriteRules : ChainablePartComponentRules
    {
        public override IEnumerable<Type> ComponentTypes
        {
            get
            {
                yield return typeof(PartSprite);
            }
        }

        [Serial( Optional = false )]
        public AtlasSprite AtlasSprite;
        [Serial( Optional = false )]
        public string Layer;
        [Serial( Optional = true )]
        public bool RandomUVRotation;
        [Serial( Optional=true)]
        public string ResetAnimationTrigger;

        /// <summary>
        /// Ordering comes from the UniqueBucket of this sprite's layer in the ship's render layers.
        /// </summary>
        public override int GetRenderOrder(ShipRules shipRules)
        {
            if (shipRules == null) throw new ArgumentNullException(nameof(shipRules));
            return shipRules.RenderLayers[Layer].UniqueBucket; 
        }

        public override ZennoVik.Ships.Parts.PartComponent CreateComponent(Part part)
        {
            return new PartSprite(part, this);
        }

        /// <summary>
        /// Reports the sprite only when asked about its own layer.
        /// </summary>
        public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            if (layerName == Layer)
            {
                yield return AtlasSprite;
            }
        }
    }
    
}
