/*
 * Shows a single indicator sprite for a part, chosen from an ordered list of indicator sources on
 * the same part. The rules name each source component and its sprite. The component resolves the
 * sources once in its constructor, creates one quad on attach, and redraws whenever any source
 * raises ShowIndicatorChanged. The first source in list order that wants its indicator wins; if
 * none do, the quad is blank.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;
using Microsoft.Xna.Framework;

namespace ZennoVik.Ships.Parts.Graphics
{
    internal class PartIndicatorSprites : ChainablePartComponent
    {
        public PartIndicatorSpritesRules Rules { get; }

        /// <summary>
        /// Filled in the same order as Rules.Indicators, so one index addresses matching entries in
        /// both.
        /// </summary>
        private readonly List<IIndicatorSource> _indicatorSources = new List<IIndicatorSource>();
        private ManagedShipQuad _quad;

        public PartIndicatorSprites(Part part, PartIndicatorSpritesRules rules)
            : base(part, rules)
        {
            Rules = rules;

            foreach (var indicatorRules in rules.Indicators)
            {
                // Throws InvalidCastException if the named component does not implement
                // IIndicatorSource.
                var source = (IIndicatorSource)part.Components[indicatorRules.Source];
                _indicatorSources.Add(source);
                source.ShowIndicatorChanged += UpdateSprite;
            }
        }

        public override void OnPartAttached()
        {
            // The quad uses no offset, no UV randomization and a zero Direction. Later rotation
            // changes still reach it through OnRotationChanged.
            _quad = new ManagedShipQuad(
                Ship.Renderer.GetLayerQuads(Rules.Layer),
                null,
                false,
                Location,
                Vector2D.Zero,
                Direction.Zero,
                Part.RootNode?.Clock);
            UpdateSprite(null, null);
        }

        public override void OnPartDetaching()
        {
            _quad.Sprite = null;
            _quad = null;
        }

        private void UpdateSprite(object sender, EventArgs eventArgs)
        {
            // Sources can raise their event before attach or after detach; with no quad there is
            // nothing to draw.
            if (_quad == null)
                return;

            // Example: with indicators A then B both showing, A's sprite is drawn and the method
            // returns before B is checked.
            for (int index = 0; index < Rules.Indicators.Length; index++)
            {
                var indicatorSource = _indicatorSources[index];
                if (indicatorSource.ShowIndicator)
                {
                    _quad.SetSprite(
                    Rules.Indicators[index].AtlasSprite,
                       Part.RootNode?.Clock);
                    return;
                }
            }

            // Reached only when no source wants an indicator.
            _quad.Sprite = null;
        }

        protected override void OnLocationChanged()
        {
            _quad.Location = Location;
        }

        protected override void OnRotationChanged()
        {
            _quad.Rotation = Rotation;
        }
    }

    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "IndicatorSprites")]
    internal class PartIndicatorSpritesRules : ChainablePartComponentRules
    {
        public override IEnumerable<Type> ComponentTypes
        {
            get
            {
                yield return typeof(PartIndicatorSprites);
            }
        }

        [ReflectiveSerializable(Explicit = true)]
        public class IndicatorRules
        {
            [Serial(Optional = false)]
            public string Source;
            [Serial(Optional = false)]
            public AtlasSprite AtlasSprite;
        }

        [Serial(Optional = false)]
        public IndicatorRules[] Indicators;

        [Serial(Optional = false)]
        public string Layer;

        public override PartComponent CreateComponent(Part part)
        {
            return new PartIndicatorSprites(part, this);
        }

        public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            if (Layer == layerName)
            {
                foreach (var indicatorRules in Indicators)
                    yield return indicatorRules.AtlasSprite;
            }
        }
    }
}
