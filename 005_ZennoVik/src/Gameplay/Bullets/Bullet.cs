/*
 * Simulates one projectile as a scene node with a circular Farseer body. It flies at Rules.Speed
 * until it touches a ship, then slows to the penetration speed and keeps moving through the hull,
 * spending a penetration budget for each unit of distance according to the resistance of the part
 * it is inside. OnCollision handles the first contact with each ship: a push on the ship, the
 * initial hit, and remembering the ship. OnAfterPhysicsUpdate then runs after every fixed step to
 * measure movement, charge penetration and damage the part under the bullet. ApplyHit applies
 * every hit's damage and particle effect, and the Serial fields let a saved bullet resume
 * mid-penetration.
 */
using System;
using Halfling;
using Halfling.Developer;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.ObjectText;
using Halfling.Platform;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Scene.Dim2;
using Halfling.Serialization.Generic;
using Halfling.PortableHashing;
using Halfling.Graphics;
using Halfling.Timing;
using Halfling.Network;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics;

using ZennoVik;
using ZennoVik.Game;
using ZennoVik.Ships;
using ZennoVik.Bullets;

namespace ZennoVik.Bullets
{
    [ReflectiveSerializable(Explicit = true)]
    class BulletN : Node, IGenericSerializable
    {
        /// <summary>
        /// Owner of the bullet; ApplyHit compares it with the hit ship's player to choose between
        /// dealing damage and stopping.
        /// </summary>
        readonly int _playerIndex;
        readonly PhysicsWrapper _physicsWrapper;

        public BulletRules Rules { get; private set; }
        public GameRoot GameRoot { get { return Root as GameRoot; } }

        /// <summary>
        /// Body centre at the previous after-physics update; the next update measures distance from
        /// here.
        /// </summary>
        [Serial]
        Vector2D _prevLoc;
        /// <summary>
        /// Running total of distance, including distance inside ships, compared against
        /// Rules.Range.
        /// </summary>
        [Serial]
        float _distTravelled;
        /// <summary>
        /// Distance moved in the last step. It is the penetration cost multiplier and the damage
        /// factor for penetrating hits, and OnHitPart, which runs from a collision, still sees the
        /// value from the preceding step.
        /// </summary>
        [Serial]
        float _distLastFrame;
        /// <summary>
        /// Set when the bullet must stop; the removal itself happens in the next
        /// OnAfterPhysicsUpdate.
        /// </summary>
        [Serial]
        bool _destroy;
        /// <summary>
        /// Ship currently being passed through; further contacts with it are ignored and its parts
        /// are looked up every step.
        /// </summary>
        [Serial]
        Ship _hitShip;
        /// <summary>
        /// Makes the HitOperational rules apply at most once per bullet; later operational parts
        /// get the penetrating or finishing rules.
        /// </summary>
        [Serial]
        bool _alreadyHitOperational;
        /// <summary>
        /// Budget left before the bullet stops, reduced by distance times part resistance.
        /// </summary>
        [Serial]
        float _penetrationRemaining;

        /// <summary>
        /// Turns a direction into a velocity: a unit vector at that angle times Rules.Speed, so
        /// Speed 20 gives a velocity of magnitude 20.
        /// </summary>
        public BulletN(BulletRules rules, int playerIndex, Vector2D worldLoc, Direction worldDirection)
            : this(rules, playerIndex, worldLoc, Vector2D.FromAngle((float)worldDirection) * rules.Speed)
        { }

        private BulletN(BulletRules rules, int playerIndex, Vector2D worldLoc, Vector2D worldVelocity)
            : base("unnamed node")
        {
            if (rules == null) throw new ArgumentNullException("rules");

            this.Rules = rules;
            _playerIndex = playerIndex;
            // Starts with the full budget; for a loaded bullet ReflectiveRead later overwrites
            // this with the saved value.
            _penetrationRemaining = rules.Penetration;

            this.Components.Add(new SpriteRenderer(rules.Sprite) { RenderBucket = (int)GameRenderBuckets.ExplosionsAndBullets });

            // The factory builds the body in GameRoot.PhysicsWorld, so it needs the node to sit
            // under a GameRoot.
            _physicsWrapper = new PhysicsWrapper(() =>
            {
                Body body = BodyFactory.CreateCircle(GameRoot.PhysicsWorld, Rules.Radius, Rules.Density, null);
                body.IsStatic = false;
                // Marks the body for Farseer's continuous collision, so a fast bullet does not
                // skip over thin parts between steps.
                body.IsBullet = true;
                body.OnCollision += OnCollision;
                body.CollisionCategories = Category.Cat2;
                // Every bullet uses Cat2 and excludes Cat2, so bullets never collide with each
                // other.
                body.CollidesWith = ~Category.Cat2;
                return body;
            })
            {
                FixedUpdateBucket = (int)FixedUpdateBuckets.GlobalPre,
                Interpolate = true,
                LinearVelocity = worldVelocity,
                AngularVelocity = Rules.SpinSpeed
            };
            this.Components.Add(_physicsWrapper);
            // Distance, penetration and damage are all worked out after each physics step, once
            // the body has moved.
            _physicsWrapper.AfterFixedUpdate += OnAfterPhysicsUpdate;

            this.Location = worldLoc;
            // Seeds the distance measurement so the first step counts from the spawn point.
            _prevLoc = worldLoc;
            this.Rotation = App.Rand.Direction();
        }

        /// <summary>
        /// Rebuilds a bullet from a save: the four values written first by WriteTo feed the normal
        /// constructor, and the remaining state follows.
        /// </summary>
        public BulletN(GenericSerialReader reader, ProgressTracker pt)
            : this(ZennoVikApp.Rules.GetBulletRules(reader.Read<string>("RulesID")),
            reader.Read<int>("PlayerIndex"),
            reader.Read<Vector2D>("Location"),
            reader.Read<Vector2D>("Velocity"))
        {
            // Restores the Serial fields, replacing the defaults the constructor set.
            reader.ReflectiveRead(this, false, pt);

            // A restored hit ship needs the same unparenting handler that OnCollision attaches, so
            // _hitShip is cleared if that ship leaves the scene.
            if (_hitShip != null)
            {
                _hitShip.Unparenting += OnHitShipRemoving;
            }
        }

        /// <summary>
        /// Writes the constructor arguments under the keys the reading constructor expects, then
        /// the Serial fields.
        /// </summary>
        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            if (writer == null) throw new ArgumentNullException("writer");

            writer.Write("RulesID", Rules.ID);
            writer.Write("PlayerIndex", _playerIndex);
            writer.Write("Location", this.Location);
            // Saves the current velocity, so a bullet inside a ship keeps its slowed penetration
            // speed.
            writer.Write("Velocity", _physicsWrapper.LinearVelocity);

            writer.ReflectiveWrite(this, progressTracker);
        }

        private void OnAfterPhysicsUpdate(object sender, FixedUpdateEventArgs e)
        {
            // Nothing is measured until the wrapper has a body.
            if (_physicsWrapper.Body == null) return;

            Vector2D loc = _physicsWrapper.Body.WorldCenter;
            _distLastFrame = (loc - _prevLoc).Magnitude;
            _distTravelled += _distLastFrame;
            _prevLoc = loc;

            if (_hitShip != null)
            {
                // Only the part under the bullet's current centre is charged; in a gap between
                // parts the budget is untouched.
                Ships.Parts.Part part = _hitShip.Parts.GetPartUnderWorldPoint(loc);
                if (part != null)
                {
                    // Example: budget 10, step distance 0.5 and resistance 4 costs 2 per step, so
                    // after five steps inside the part the budget reaches 0.
                    if (part.HasOperationalIntegrity)
                        _penetrationRemaining -= _distLastFrame * part.Rules.OperationalPenetrationResistance;
                    else
                        _penetrationRemaining -= _distLastFrame * part.Rules.StructuralPenetrationResistance;

                    // While budget remains, the step's distance scales the damage; the step that
                    // exhausts it uses the finishing rules instead.
                    if (_penetrationRemaining > 0)
                        OnPenetratingPart(part, _distLastFrame);
                    else
                        OnFinishedPenetratingPart(part);
                }
            }

            // Removal happens here for any of three reasons: a flag set during collision or hits,
            // going past Range, or running out of penetration.
            if (_destroy || _distTravelled > Rules.Range || _penetrationRemaining <= 0)
                Destroyed();
        }

        /// <summary>
        /// Contact callback for the bullet body; it decides what the touch means and never lets the
        /// contact push the bodies.
        /// </summary>
        private bool OnCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // A bullet already marked for removal, or out of the scene, ignores further contacts.
            if (_destroy || Root == null) return false;

            // slow down to penetration speed when we collide
            _physicsWrapper.LinearVelocity = _physicsWrapper.LinearVelocity.Normalize() * Rules.PenetrationSpeed;

            // check what we hit
            Ship otherShip = fixtureA.Body.UserData as Ship ?? fixtureB.Body.UserData as Ship;
            // Anything that is not a ship stops the bullet.
            if (otherShip != null)
            {
                // Contacts with the ship already being penetrated are handled per step in
                // OnAfterPhysicsUpdate, not here.
                if (otherShip != _hitShip)
                {
                    // The contact is mapped to a ship part; if no part matches, the bullet is
                    // stopped instead.
                    Ships.Parts.Part part = otherShip.Physics.GetContactPart(contact);
                    if (part != null)
                    {
                        // Order matters: push first, then hit damage, then swap the unparenting
                        // subscription from any previous ship to the new one.
                        ApplyExplosionImpulse(part);

                        OnHitPart(part);

                        if (_hitShip != null)
                            _hitShip.Unparenting -= OnHitShipRemoving;

                        _hitShip = otherShip;
                        _hitShip.Unparenting += OnHitShipRemoving;
                    }
                    else
                    {
                        _destroy = true;
                    }
                }
            }
            else
            {
                _destroy = true;
            }
            // Returning false from a Farseer collision handler disables the contact, so the bullet
            // passes into the ship rather than bouncing off.
            return false;
        }

        /// <summary>
        /// Drops the reference when the hit ship is unparented, so later steps stop looking up
        /// parts on it.
        /// </summary>
        private void OnHitShipRemoving(object sender, NodeEventArgs e)
        {
            _hitShip.Unparenting -= OnHitShipRemoving;
            _hitShip = null;
        }

        /// <summary>
        /// Applies the full initial hit, then charges the budget for the preceding step's distance;
        /// this can remove the bullet right away.
        /// </summary>
        private void OnHitPart(Ships.Parts.Part part)
        {
            if (part.HasOperationalIntegrity)
            {
                ApplyHit(part, Rules.HitOperational, 1);
                _alreadyHitOperational = true;
            }
            else
                ApplyHit(part, Rules.HitStructure, 1);

            if (part.HasOperationalIntegrity)
                _penetrationRemaining -= _distLastFrame * part.Rules.OperationalPenetrationResistance;
            else
                _penetrationRemaining -= _distLastFrame * part.Rules.StructuralPenetrationResistance;

            if (_penetrationRemaining <= 0)
                Destroyed();
        }

        /// <summary>
        /// damageFactor is the step distance, so damage scales with movement: OperationalDamage 20
        /// at 0.5 per step gives 10 per step.
        /// </summary>
        private void OnPenetratingPart(Ships.Parts.Part part, float damageFactor)
        {
            if (part.HasOperationalIntegrity)
            {
                // An operational part reached only by moving through the ship still receives the
                // one-time initial operational hit first.
                if (!_alreadyHitOperational)
                {
                    ApplyHit(part, Rules.HitOperational, 1);
                    _alreadyHitOperational = true;
                }
                else
                    ApplyHit(part, Rules.PenetratingOperational, damageFactor);
            }
            else
                ApplyHit(part, Rules.PenetratingStructure, damageFactor);
        }

        /// <summary>
        /// Runs on the step that exhausts the budget, so the final part gets a flat, unscaled hit.
        /// </summary>
        private void OnFinishedPenetratingPart(Ships.Parts.Part part)
        {
            if (part.HasOperationalIntegrity)
            {
                if (!_alreadyHitOperational)
                {
                    ApplyHit(part, Rules.HitOperational, 1);
                    _alreadyHitOperational = true;
                }
                else
                    ApplyHit(part, Rules.FinishedPenetratingOperational, 1);
            }
            else
            {
                ApplyHit(part, Rules.FinishedPenetratingStructure, 1);
            }
        }

        /// <summary>
        /// The only place damage and particle effects are applied; non-enemy parts take no damage
        /// and stop the bullet.
        /// </summary>
        private void ApplyHit(Ships.Parts.Part part, BulletHitRules hitRules, float damageFactor)
        {
            if (GameRoot.ArePlayersEnemies(_playerIndex, part.Ship.Metadata.PlayerIndex))
            {
                if (part.IsOwned)
                {
                    // Damage is truncated to an int after scaling, so 15 at factor 0.3 gives 4.
                    part.OperationalHealth -= (int)((float)hitRules.OperationalDamage * damageFactor);
                    // Structural damage is skipped once the operational hit has already destroyed
                    // the part.
                    if (!part.IsDestroyed)
                        part.StructuralHealth -= (int)((float)hitRules.StructuralDamage * damageFactor);
                }
            }
            else
            {
                _destroy = true;
            }

            // The effect spawns for every hit, including hits on friendly parts.
            ParticleEffect.SpawnOneShot(
                _physicsWrapper.Location,
                _physicsWrapper.Rotation,
                hitRules.ParticleEffect, GameRoot);
        }

        /// <summary>
        /// Pushes the hit ship along the ship-local axis on which the bullet sits farthest from the
        /// part's centre, away from that side.
        /// </summary>
        private void ApplyExplosionImpulse(Ships.Parts.Part part)
        {
            Vector2D explosionLoc = _physicsWrapper.Body.WorldCenter;
            Vector2D partRelativeCenter = part.Ship.TransformPointFromWorld(explosionLoc);

            Vector2D diff = partRelativeCenter - part.Rect.Center;
            Vector2D impulse;
            // Example: a local offset of (-3, 1) from the part centre picks X; since X is negative
            // the impulse is (+ExplosionImpulse, 0). Equal offsets fall to the Y branch.
            if (Math.Abs(diff.X) > Math.Abs(diff.Y))
            {
                if (diff.X < 0)
                    impulse = new Vector2D(Rules.ExplosionImpulse, 0);
                else
                    impulse = new Vector2D(-Rules.ExplosionImpulse, 0);
            }
            else
            {
                if (diff.Y < 0)
                    impulse = new Vector2D(0, Rules.ExplosionImpulse);
                else
                    impulse = new Vector2D(0, -Rules.ExplosionImpulse);
            }

            // The impulse is chosen in ship space and converted to world space before it is
            // applied at the bullet's position.
            Vector2D impulseWorld = part.Ship.TransformVectorToWorld(impulse);
            part.Ship.Physics.Body.ApplyLinearImpulse(impulseWorld, explosionLoc);
        }

        void Destroyed()
        {
            GameRoot.RemoveBullet(this);
        }
    }
}
