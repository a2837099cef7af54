/*
 * A part component shield that counts a shot only when it comes from an enemy, reaches the
 * shield's rim and falls inside its coverage arc. While the part is operational, the shield has a
 * circle fixture on the ship's body and is toggled on. Losing operation removes the fixture and
 * toggles it off. Attaching adds the shield to the ship's Shields, and detaching removes it. Hits
 * can drain a named ammo storage component, and that storage's fill level becomes the effect
 * factor.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Halfling.Geometry;
using Halfling.Serialization;
using Microsoft.Xna.Framework;
using ZennoVik.Ships.Parts.Ammo;
using ZennoVik.Ships.Rendering;
using Angle = Halfling.Geometry.Angle;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Ships.Parts.Defenses
{
	/// <summary>
	/// Provides a damage absorbing shield with a coverage arc (directionality), meaning that when
	/// determining whether a shot hit the shield, it also checks that the direction from the shield
	/// center to the impact lies within this arc, relative to the ship and the part's orientation.
	/// The size of this arc is determined by the Arc property
	/// of the part's rules.
	/// </summary>
    internal class ArcShield : ChainablePartComponent, IPartComponentToggle
    {
        private readonly BaseAmmoStorage _drainAmmoFrom;

        private Fixture _fixture;

        private bool p_isToggledOn;

        public event EventHandler<EventArgs> ToggleChanged;

        public ArcShieldRules Rules { get; }

        public bool IsToggleOn
        {
            get => this.p_isToggledOn;
            set
            {
                // ToggleChanged is raised only when the value actually changes.
                if (value != this.p_isToggledOn)
                {
                    this.p_isToggledOn = value;
                    if (this.ToggleChanged != null)
                        this.ToggleChanged(this, EventArgs.Empty);
                }
            }
        }

        public ArcShield(Part part, ArcShieldRules rules)
           	: base(part, rules)
        {
            this.Rules = rules;

            if (!string.IsNullOrEmpty(rules.DrainAmmoFrom))
            {
                // The named component must be a BaseAmmoStorage, or the cast throws. Its ammo
                // changes then invalidate the effect factor.
                this._drainAmmoFrom = (BaseAmmoStorage) part.Components[rules.DrainAmmoFrom];
                this._drainAmmoFrom.AmmoChanged += this.OnAmmoChanged;
            }

            part.BecameOperational += this.OnPartBecameOperational;
            part.BecameNonOperational += this.OnPartBecameNonOperational;
        }

        public bool ValidateShieldHit(Vector2D bulletLoc, Vector2D bulletVel, int bulletPlayerIndex)
        {
            if (this.Ship == null)
            {
                return false;
            }

            if (!this.Ship.IsEnemiesWith(bulletPlayerIndex))
            {
                return false;
            }

            var worldLoc = this.Ship.Physics.TransformPointToWorld(this.Location);
            var bulletVec = bulletLoc - worldLoc;
            // Rejects impacts more than half a unit inside the radius. With radius 3, a hit at
            // distance 2.4 gives 0.6 and is rejected, while 2.6 gives 0.4 and passes. Hits beyond
            // the radius give a negative value and also pass.
            if (this.Rules.Radius - bulletVec.Magnitude > 0.5f)
            {
                return false;
            }

            // This is the bullet's velocity relative to the ship's body at the impact point. A
            // negative dot product with the outward vector means the shot is heading in, so
            // outgoing shots return false.
            var relativeVel = bulletVel - this.Ship.Physics.Body.GetLinearVelocityFromWorldPoint(bulletLoc);
            if (relativeVel.Dot(bulletVec) < 0)
            {
                // The arc starts half its size before the shield's world rotation, so it is
                // centered on that rotation. An arc of a quarter turn spans an eighth of a turn on
                // each side.
                var arc = new Arc(this.Ship.Physics.TransformRotationToWorld(this.Rotation) - this.Rules.Arc / 2, this.Rules.Arc);
                return arc.Contains(bulletVec.Direction);
            }
            return false;
        }

        public void OnHit(Vector2D bulletLoc, int damage)
        {
            if (this._drainAmmoFrom != null)
            {
                // Drains damage times AmmoDrainPerDamage, truncated to an int. For example, damage
                // 7 at 0.5 drains 3.
                this._drainAmmoFrom.Ammo -= (int)(damage * this.Rules.AmmoDrainPerDamage);
            }

            var transformedHitLoc = this.Ship.Physics.TransformPointFromWorld(bulletLoc);
            var hitVector = transformedHitLoc - this.Location;
            // The hit direction is taken in the ship's frame, minus the component's rotation, so
            // hit effects play relative to the shield's facing.
            var dir = hitVector.Direction - (float)this.Rotation;

            this.PlayOneShotEffects(this.Rules.HitEffects, true, hitVector, (Angle)dir);
        }

        public void DrawCoverageArc(Color colorScale)
        {
            if (this.Rules.CoverageArcSprite != null)
            {
                this.Rules.DrawCoverageArc(this.Location, this.Rotation, colorScale);
            }
        }

        public override void OnPartAttached()
        {
            this.Ship.Shields.Add(this);
        }

        public override void OnPartDetaching()
        {
            this.Ship.Shields.Remove(this);
        }

        private void OnPartBecameOperational(object sender, EventArgs e)
        {
            // Passing this component as the fixture's user data ties collisions back to the
            // shield. The fixture is in category 5 and collides only with category 4.
            this._fixture = FarseerPhysics.Factories.FixtureFactory.AttachCircle(
                this.Rules.Radius, 0, this.Ship.Physics.Body, this.Location, this);

            this._fixture.CollisionCategories = Category.Cat5;
            this._fixture.CollidesWith = Category.Cat4;
            this.IsToggleOn = true;
        }

        private void OnPartBecameNonOperational(object sender, EventArgs e)
        {
            // The delegate destroys the fixture and clears the field. IsToggleOn is set false
            // after the call.
            this.Game.ExecutePhysicsModification(delegate
            {
                this._fixture.Body.DestroyFixture(this._fixture);
                this._fixture = null;
            });
            this.IsToggleOn = false;
        }

        protected override float GetEffectFactor()
        {
            if (this._drainAmmoFrom != null)
            {
                // The factor is the fraction of maximum ammo, with a floor of 0.01. For example,
                // 25 of 100 gives 0.25, and 0 or less gives 0.01.
                return Math.Max((float)this._drainAmmoFrom.Ammo / this._drainAmmoFrom.Rules.MaxAmmo, 0.01f);
            }
            return 1f;
        }

        /// <summary>
        /// Left empty, so changes to an attached effect factor have no effect here.
        /// </summary>
        protected override void OnAttachedEffectFactorChanged(object sender, EventArgs e)
        {
        }

        private void OnAmmoChanged(object sender, EventArgs e)
        {
            this.InvalidateEffectFactor();
        }
    }
}
