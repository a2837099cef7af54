/*
 * Serialized rules for the arc shield: radius, arc, ammo drain and hit effects, plus optional
 * sprites for a blueprint arc and an in-game coverage arc. After deserialization, each sprite that
 * is present gets a static graphics array of quads forming a band along the arc. The two draw
 * methods move to the component's location and rotation, then draw that array tinted by
 * colorScale. The rules create ArcShield components and report special blueprints only when a
 * blueprint arc sprite is set.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Game.Effects;
using System.Collections.Generic;

#pragma warning disable SA1600 // Elements should be documented

namespace ZennoVik.Ships.Parts.Defenses
{
    [ReflectiveSerializable(Explicit = true), SerialDerivedType(TypeName = "ArcShield")]
    internal partial class ArcShieldRules : ChainablePartComponentRules, IAfterReflectiveDeserialize
    {
        /// <summary>
        /// The default drains one ammo per point of damage.
        /// </summary>
        [Serial(Optional = true)]
        public float AmmoDrainPerDamage = 1;

        [Serial]
        public float Radius;

        [Serial]
        public Angle Arc;

        [Serial(Optional = true)]
        public string DrainAmmoFrom;

        [Serial(Optional = true)]
        public MultiEffectRules HitEffects;

        // Blueprint
        [Serial(Optional = true)]
        public ISprite BlueprintArcSprite;

        [Serial(Optional = true)]
        public int BlueprintArcSpriteSegments;

        [Serial(Optional = true)]
        public ISprite CoverageArcSprite;

        [Serial(Optional = true)]
        public int CoverageArcSpriteSegments;

        private GraphicsArray<Quad> _blueprintArcQuads;

        private GraphicsArray<Quad> _coverageArcQuads;
    }

    internal partial class ArcShieldRules
    {
        public override IEnumerable<System.Type> ComponentTypes
        {
            get
            {
                yield return typeof(ArcShield);
            }
        }

        /// <summary>
        /// DrawSpecialBlueprints draws _blueprintArcQuads, which is built only when this sprite is
        /// set.
        /// </summary>
        public override bool HasSpecialBlueprints => BlueprintArcSprite != null;

        public override PartComponent CreateComponent(Part part)
        {
            return new ArcShield(part, this);
        }

        public override void DrawSpecialBlueprints(
            Vector2D componentLoc,
            Direction componentRot,
            Color colorScale)
        {
            // The quads are built around the origin and centered on angle 0, so this transform
            // places them at the component and turns them to its rotation.
            using (App.Graphics.PushTransform(
                Matrix.Translation(componentLoc) * Matrix.RotationZ(componentRot)))
            {
                App.Graphics.SetToMaterial(BlueprintArcSprite);
                App.Graphics.Color *= colorScale;
                App.Graphics.Draw(_blueprintArcQuads);
            }
        }

        public void DrawCoverageArc(
            Vector2D componentLoc,
            Direction componentRot,
            Color colorScale)
        {
            using (App.Graphics.PushTransform(
                Matrix.Translation(componentLoc) * Matrix.RotationZ(componentRot)))
            {
                App.Graphics.SetToMaterial(CoverageArcSprite);
                App.Graphics.Color *= colorScale;
                App.Graphics.Draw(_coverageArcQuads);
            }
        }
    }

    internal partial class ArcShieldRules : IAfterReflectiveDeserialize
    {
        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            if (BlueprintArcSprite != null)
            {
                _blueprintArcQuads = CreateArcQuads(BlueprintArcSprite, BlueprintArcSpriteSegments);
            }

            if (CoverageArcSprite != null)
            {
                _coverageArcQuads = CreateArcQuads(CoverageArcSprite, CoverageArcSpriteSegments);
            }
        }
    }

    internal partial class ArcShieldRules
    {
        private GraphicsArray<Quad> CreateArcQuads(
            ISprite sprite,
            int segments)
        {
            var quads = new Quad[segments];
            for (int i = 0; i < segments; i++)
            {
                var quad = new Quad(Vector2D.Zero, sprite);

                // Each segment spans Arc divided by segments, shifted back by half the arc so the
                // band is centered on angle 0. For example, an arc of 90 in 3 segments gives
                // segment 1 the span -15 to 15.
                var segmentSize = (Angle)(
                    (float)Arc / segments);
                var halfArc = (Angle)((float)Arc / 2);
                var angle0 = (Angle)(
                    ((float)segmentSize * i) - (float)halfArc);
                var angle1 = (Angle)(
                    ((float)segmentSize * (i + 1)) - (float)halfArc);
                var direction0 = Vector2D.FromAngle(angle0);
                var direction1 = Vector2D.FromAngle(angle1);

                // The band is as thick as the sprite's height: V1 and V2 sit on the outer radius,
                // and V3 and V4 sit on the inner one.
                var innerRadius = Radius - sprite.Size.Y;
                quad.V1.Location = direction0 * Radius;
                quad.V2.Location = direction1 * Radius;
                quad.V3.Location = direction0 * innerRadius;
                quad.V4.Location = direction1 * innerRadius;

                // The texture's U range is split evenly across the segments, so the sprite
                // stretches once along the whole arc. For example, segment 1 of 4 uses 0.25 to
                // 0.5.
                var u0 = (float)i / segments;
                var u1 = (float)(i + 1) / segments;

                quad.V1.TextureUV.X = quad.V3.TextureUV.X = u0;
                quad.V2.TextureUV.X = quad.V4.TextureUV.X = u1;

                // Zero alpha on these vertices fades the start edge of the first segment and the
                // end edge of the last one.
                if (i == 0)
                {
                    quad.V1.Color.A = 0;
                    quad.V3.Color.A = 0;
                }
                else if (i == segments - 1)
                {
                    quad.V2.Color.A = 0;
                    quad.V4.Color.A = 0;
                }

                quads[i] = quad;
            }

            return App.Graphics
                .CreateGraphicsArray(quads, PerformanceMode.Static);
        }
    }
}
