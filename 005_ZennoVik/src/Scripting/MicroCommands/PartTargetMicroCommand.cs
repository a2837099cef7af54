/*
 * Order for a ship to attack one part of another ship. It stays valid while that part's ship
 * exists, is not destroyed and is hostile to the issuer. It completes when the part's operational
 * health reaches zero, but only if the part had operational health when the order was built. The
 * ship's operational weapons whose coverage reaches the part supply the origins. The overlay draws
 * lines from those origins, a shrinking nine-slice around the part and a reticle, all styled by
 * rules taken from the ship.
 */
using ZennoVik.Game.Overlays;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Weapons;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using System;
using System.Linq;
using System.Collections.Generic;

namespace ZennoVik.Ships.Commands {
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "PartTarget")]
    class PartTargetMicroCommand : MicroCommand {

        [Serial]
        public Part Target { get; private set; }

        [Serial]
        public bool SatisfiedWhenOperationalDestroyed { get; set; }

        public PartTargetMicroCommandRules Rules => Ship.Rules.Commands.PartTarget;

        public override Vector2D NextCommandOrigin => Target.WorldCenter;

        public PartTargetMicroCommand(Ship ship, Part target) : base(ship) {
            if(target is null) {
                throw new ArgumentNullException(nameof(target));
            }
            Target = target;
            // A part that already has zero operational health would otherwise satisfy the order at
            // once, so the flag is false in that case.
            SatisfiedWhenOperationalDestroyed = target.OperationalHealth > 0;
        }
        public PartTargetMicroCommand(GenericSerialReader reader) : base(reader) { }

        public override bool IsValid() {
            // The null check comes first because the later terms dereference Target.Ship.
            return !(Target.Ship is null)
            && !Target.IsDestroyed
            && Target.Ship.Exists
            && Target.Ship.IsEnemiesWith(Ship);
        }
        public override bool IsSatisfied() {
            return SatisfiedWhenOperationalDestroyed && Target.OperationalHealth == 0;
        }
        public override void DrawOverlay(IEnumerable<Vector2D> origins, float cameraScale, Color colorFactor) {
            App.Renderer.SetToMaterial((IMaterial)null);
            Vector2D targetLoc = Target.WorldCenter;

            foreach(var origin in origins) {
                Rules.TargetLine.Draw(origin, targetLoc, colorFactor, 0, cameraScale);
            }

            // While this value is negative, such as when PlayerTimeGiven is still in the future,
            // the nine-slice is not drawn.
            Time timeSinceGiven = App.Clock.Time - PlayerTimeGiven;

            float NineSliceShrinkDuration = (float)Rules.TargetNineSliceShrinkDuration;

            if(timeSinceGiven >= (Time)0f) {
                // With a 0.5 duration and 0.25 elapsed, t is 0.5, so the tint is halfway from
                // transparent white to colorFactor and the inflate is half of
                // TargetNineSliceShrinkFromInflate.
                float t = Mathx.InverseLerp(0, NineSliceShrinkDuration, (float)timeSinceGiven);
                Color tint = Color.Lerp(Color.TransparentWhite, colorFactor, t);
                float nineSliceInflate = Mathx.Lerp(Rules.TargetNineSliceShrinkFromInflate, 0, t);
                // The inflate pads every side, hence the doubling: a 10x6 part with an inflate of
                // 4 gives an 18x14 rect.
                Vector2D size = (Vector2D)Target.Size + new Vector2D(nineSliceInflate, nineSliceInflate) * 2;
                Rect rect = Rect.CenteredOn(targetLoc, size);
                Rules.TargetNineSlice.Draw(rect, Target.Ship.Rotation, tint, 0, 1f);
            }

            App.Renderer.SetToMaterial(Rules.ReticleSprite);
            Rect reticleRect = Rect.CenteredOn(targetLoc, Rules.ReticleSprite.Size);
            Quad reticleQuad = new Quad(reticleRect, Rules.ReticleSprite);
            reticleQuad.SetColor(Rules.ReticleSprite.VertexColor * colorFactor);
            App.Renderer.Draw(ref reticleQuad);
        }
        public override IEnumerable<Vector2D> GetOriginsOnShip() {
            // Coverage tests and weapon locations use ship-local space, so the target is brought
            // into it first.
            Vector2D localTargetLoc = Ship.TransformPointFromWorld(Target.WorldCenter);
            foreach(WeaponBase weapon in Ship.Weapons.Where(w => w.IsOperational)) {
                if(weapon.IsInCoverage(localTargetLoc, true, false)) {
                    yield return Ship.TransformPointToWorld(weapon.Location);
                }
            }
        }
        protected override MicroCommand CloneSubclass() {
            // The constructor recomputes SatisfiedWhenOperationalDestroyed from the part's current
            // health rather than copying the flag.
            return new PartTargetMicroCommand(Ship, Target);
        }
    }
    [ReflectiveSerializable(Explicit = true)]
    class PartTargetMicroCommandRules {
        [Serial]
        public CappedLine TargetLine;
        [Serial]
        public NineSlice TargetNineSlice;
        [Serial]
        public Time TargetNineSliceShrinkDuration;
        [Serial]
        public float TargetNineSliceShrinkFromInflate;
        [Serial]
        public ISprite ReticleSprite;

        public PartTargetMicroCommandRules() { }
    }
}
