using System;
using FarseerPhysics.Dynamics;
using Halfling.Collections;
using Halfling.Game;
using Halfling.Geometry;
using Halfling.Pooling;
using Halfling.Scene;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Defenses;
using ZennoVik.Ships.Rendering;
using ZennoVik.Game;


namespace ZennoVik.Bullets
{
    [ReflectiveSerializable(Explicit = true)]
    class Bullet : Node, IGenericSerializable
    {
        // Serialized fields
        [Serial]
        Vector2D _prevLoc;
        [Serial]
        float _lifetimeRemaining;
        [Serial]
        Ship _hitShip;
        [Serial]
        bool _alreadyHitOperational;
        [Serial]
        float _penetrationRemaining;

        // Constant fields
        public BulletRules Rules { get; }

        // Volatile fields
        readonly int _playerIndex;
        readonly PhysicsWrapper _physicsWrapper;
        Vector2D? _contactPoint;
        bool _markedForDestruction;
        
        // Derived properties
        public GameRoot Game { get { return Root as GameRoot; } }
        
        
        public Bullet(BulletRules rules, int playerIndex, Vector2D worldLoc, Direction worldDirection, Vector2D inheritVelocity)
            : base ("unnamed node")
        {
            if (rules == null)
                throw new ArgumentNullException("rules");

            Rules = rules;
            _playerIndex = playerIndex;
            _penetrationRemaining = Math.Max(rules.Penetration, float.Epsilon);
            _lifetimeRemaining = rules.Lifetime;

            Components.Add(new SpriteRenderer(rules.Sprite)
            {
                RenderBucket = 20,
            });

            _physicsWrapper = new PhysicsWrapper(() =>
            {
                // Create the physics shape and body
                var body = FarseerPhysics.Factories.BodyFactory.CreateCircle(Game.PhysicsWorld, Rules.Radius, Rules.Density);
                body.IsStatic = false;
                body.IsBullet = true;
                body.OnCollision += OnCollision;
                body.CollisionCategories = Category.Cat4;
                body.CollidesWith = ~Category.Cat4;
                return body;
            })
            {
                FixedUpdateBucket = FixedUpdateBuckets.Physics,
                Interpolate = true,
                LinearVelocity = Vector2D.FromAngle(worldDirection) * rules.Speed + inheritVelocity,
                AngularVelocity = Rules.SpinSpeed,
            };
            Components.Add(_physicsWrapper);
            _physicsWrapper.AfterFixedUpdate += OnAfterPhysicsUpdate;

            Location = worldLoc;
            _prevLoc = worldLoc;
            Rotation = worldDirection;
        }
        
        
        public Bullet(GenericSerialReader reader, ProgressTracker pt)
            : this(ZennoVikApp.Rules.GetBulletRules(reader.Read<string>("RulesID", ReadFlags.None, null)),
                    reader.Read<int>("PlayerIndex", ReadFlags.None, null),
                    reader.Read<Vector2D>("Location", ReadFlags.None, null),
                    reader.ReadOptional("Rotation", Direction.Zero, ReadFlags.None, null),
                    reader.Read<Vector2D>("Velocity", ReadFlags.None, null))
        {
            // Read the serializable contents of this class
            reader.ReflectiveRead(this, false, pt);

            // Setup the removal handler for the hit ship
            if (_hitShip != null)
                _hitShip.Unparenting += OnHitShipRemoving;
        }


        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write("RulesID", Rules.ID, WriteFlags.None);
            writer.Write("PlayerIndex", _playerIndex, WriteFlags.None);
            writer.Write("Location", Location, WriteFlags.None);
            writer.Write("Rotation", Rotation, WriteFlags.None);
            writer.Write("Velocity", _physicsWrapper.LinearVelocity, WriteFlags.None);
            writer.ReflectiveWrite(this, progressTracker);
        }
        
        
        void OnAfterPhysicsUpdate(object sender, FixedUpdateEventArgs e)
        {
            if (_markedForDestruction)
            {
                Game.Bullets.Remove(this);
                return;
            }

            // Update the remaining lifetime
            _lifetimeRemaining = (float)((Time)_lifetimeRemaining - e.FixedUpdater.Interval);

            // Calculate the distance since the last physics update
            Vector2D curLoc = (Vector2D)_physicsWrapper.Body.WorldCenter;
            float distSincePrev = (curLoc - _prevLoc).Magnitude;
            _prevLoc = curLoc;

            // Check for a physics collision that delayed position update
            if (_contactPoint != null)
            {
                _physicsWrapper.Location = _contactPoint.Value;
                _contactPoint = null;
            }

            // Check for penetrating the hit part
            else
            {
                Part closestPart = (_hitShip == null) ? null :
                    _hitShip.Parts.GetPartUnderWorldPoint(curLoc, PartRectType.Normal);
                if (closestPart != null)
                {
                    // Penetrate the hit part
                    _penetrationRemaining -= distSincePrev * closestPart.Rules.PenetrationResistance;
                    OnPenetratingPart(closestPart, distSincePrev);
                    if (_penetrationRemaining <= 0.0f)
                        OnFinishedPenetratingPart(closestPart);
                }
            }

            // Check for destroying the bullet
            if ((_lifetimeRemaining <= 0.0f) || (_penetrationRemaining <= 0.0f))
                Game.Bullets.Remove(this);
        }


        bool OnCollision(Fixture ourFixture, Fixture theirFixture, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // Check if this bullet is alive
            if ((Root == null) || _markedForDestruction) return false;


            // Check for colliding with a ship
            Ship hitShip = theirFixture.Body.UserData as Ship;
            if (hitShip != null)
            {
                // Check for colliding with a new ship
                if (hitShip != _hitShip)
                {
                    Microsoft.Xna.Framework.Vector2 normal;
                    FarseerPhysics.Common.FixedArray2<Microsoft.Xna.Framework.Vector2> normals;
                    contact.GetWorldManifold(out normal, out normals);

                    // Get the world collision normal, facing the point of origin of the bullet
                    if (contact.FixtureA == theirFixture)
                        normal = -normal;
                    normal.Normalize();

                    // Determine where we would expect to have collided
                    Vector2D worldPoint  = (Vector2D)_physicsWrapper.Body.WorldCenter;

                    // Check for colliding with a shield
                    ArcShield hitShield = theirFixture.UserData as ArcShield;
                    if (hitShield != null)
                    {
                        // Ignore anything that isn't a valid shield hit
                        if (hitShield.ValidateShieldHit(worldPoint, (Vector2D)ourFixture.Body.LinearVelocity, _playerIndex))
                        {
                            _contactPoint = worldPoint;

                            // Register the shield hit
                            OnHitShield(hitShield);
                            hitShip.Physics.Body.ApplyLinearImpulse(normal * Rules.ExplosionImpulse, (Microsoft.Xna.Framework.Vector2)worldPoint);
                        }
                    }
                    else
                    {
                        // Check if there's a normal part (not a repair rect) at the contact point
                        Part hitPart = hitShip.Physics.GetContactPart(theirFixture, worldPoint);
                        if (hitPart != null)
                        {
                            _contactPoint = worldPoint;
                            
                            // Update the linear velocity to exactly match the ship plus some extra speed
                            _physicsWrapper.LinearVelocity = _physicsWrapper.LinearVelocity.Normalize() * Rules.PenetrationSpeed +
                                (Vector2D)hitShip.Physics.Body.LinearVelocity;

                            // Register the collision
                            OnHitPart(hitPart, (Vector2D)normal);
                            hitShip.Physics.Body.ApplyLinearImpulse(normal * Rules.ExplosionImpulse, (Microsoft.Xna.Framework.Vector2)worldPoint);

                            // Setup handlers for the hit ship being removed
                            if (_hitShip != null)
                                _hitShip.Unparenting -= OnHitShipRemoving;
                            _hitShip = hitShip;
                            _hitShip.Unparenting += OnHitShipRemoving;
                        }

                        else
                        {
                            // No longer collidable since we've hit something we cannot collide with
                            _markedForDestruction = true;
                            return false;
                        }
                    }
                }
            }

            // No longer collidable since we've hit something that isn't the hit ship
            else _markedForDestruction = true;


            // Never collide with any dynamic fixtures (other bullets can pass through; they are always the dynamic fixture if they are the fixture that called this)
            return false;
        }


        void OnHitShipRemoving(object sender, NodeEventArgs e)
        {
            // Clear the _hitShip field so we won't be serializing a reference to a removed object
            _hitShip.Unparenting -= OnHitShipRemoving;
            _hitShip = null;
        }


        void OnHitShield(ArcShield shield)
        {
            // Create the hit effect on the shield
            CreateHitEffect(shield.Ship, Rules.HitShield);

            // Register the collision with the shield
            shield.OnHit(_contactPoint.Value, shield.Ship.IsInvulnerable ? 0 : Rules.HitShield.Damage);
                
            // No longer collidable since we've hit a shield and died
            _markedForDestruction = true;
        }


        void OnHitPart(Part part, Vector2D worldNormal)
        {
            // Inflict direct damage on the hit part
            if (part.Rules.HealthType == HealthType.Operational)
            {
                ApplyHit(part, Rules.HitOperational, 1.0f);
                _alreadyHitOperational = true;
            }
            else ApplyHit(part, Rules.HitStructural, 1.0f);


            // PENETRATION
            
            // Reduce remaining bullet penetration and check for death
            if (part.Rules.PenetrationResistance >= _penetrationRemaining)
                _penetrationRemaining = 0.0f;
            if (_penetrationRemaining <= 0.0f)
                _markedForDestruction = true;
        }


        void OnPenetratingPart(Part part, float distance)
        {
            // Inflict partial damage on the hit part across the distance we just traveled
            if (part.Rules.HealthType == HealthType.Operational)
            {
                if (!_alreadyHitOperational)
                {
                    ApplyHit(part, Rules.HitOperational, 1.0f);
                    _alreadyHitOperational = true;
                }
                else
                    ApplyHit(part, Rules.PenetratingOperational, distance);
            }
            else ApplyHit(part, Rules.PenetratingStructural, distance);
        }


        void OnFinishedPenetratingPart(Part part)
        {
            // Inflict remainder damage on the hit part
            if (part.Rules.HealthType == HealthType.Operational)
            {
                if (!_alreadyHitOperational)
                {
                    ApplyHit(part, Rules.HitOperational, 1.0f);
                    _alreadyHitOperational = true;
                }
                else
                    ApplyHit(part, Rules.FinishedPenetratingOperational, 1.0f);
            }
            else ApplyHit(part, Rules.FinishedPenetratingStructural, 1.0f);
        }


        void CreateHitEffect(Ship hitShip, BulletRules.HitRules hitRules)
        {
            // Apply the hit effect, if there is one
            if (hitRules.Effects != null)
            {
                var localLoc = hitShip.Physics.ConvertWorldPointFromPhysics(_physicsWrapper.Location);
                var localVel = (Vector2D)hitShip.Physics.Body.GetLinearVelocityFromWorldPoint((Microsoft.Xna.Framework.Vector2)localLoc);
                hitRules.Effects.PlayOneShot(Game, localLoc, _physicsWrapper.Rotation, localVel);
            }
        }


        void ApplyHit(Part part, BulletRules.HitRules hitRules, float damageFactor)
        {
            // Inflict damage on the hit part
            CreateHitEffect(part.Ship, hitRules);
            if (part.Ship != null)
            {
                if (GameRoot.ArePlayersEnemies(_playerIndex, part.Ship.Metadata.PlayerIndex) && (!part.Ship.IsInvulnerable))
                    part.Health -= (int)(hitRules.Damage * damageFactor);
                else _markedForDestruction = true;
            }
        }
    }
}
