/*
 * Models one ship part that owns components built from its rules, and tracks its health, the crew
 * inside it and whether it is operational. The constructor creates each component and indexes it
 * by rule ID and by each declared component type. It also counts unmet whole-part prerequisites;
 * that count, together with the activation hooks, decides when BecameOperational and
 * BecameNonOperational fire. Setting Health to zero plays the destroyed effect and raises
 * Destroyed. WriteTo and the reader constructor mirror each other: rule IDs, an offset location,
 * health as a numerator and denominator pair, and per-component state.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Game;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Pathing;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts.Doors;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZennoVik.Ships.Parts {
    class Part : CommonBasePart, ITarget, IGenericSerializable {
        #region Member Variables

        /// <summary>
        /// Keyed by component rule ID; the constructor uses Add, so two components with the same ID
        /// throw there.
        /// </summary>
        private readonly Dictionary<string, PartComponent> _components =
            new Dictionary<string, PartComponent>();
        /// <summary>
        /// A component is added once to the list of every type in its ComponentTypes, so it can sit
        /// in several lists. Each list keeps creation order, so GetComponent returns the
        /// earliest-created match.
        /// </summary>
        private readonly Dictionary<Type, List<PartComponent>> _componentsByType =
            new Dictionary<Type, List<PartComponent>>();
        /// <summary>
        /// Filled and emptied only through OnCrewmanEntered and OnCrewmanLeft; nothing stops the
        /// same crewman being added twice.
        /// </summary>
        private readonly List<Crewman> _crewPresent = new List<Crewman>();

        /// <summary>
        /// Set and cleared by the activation hooks; IsOperational needs this to be true and the
        /// unmet count to be zero.
        /// </summary>
        private bool _operationalEnabled;
        /// <summary>
        /// Number of whole-part prerequisites currently unmet. It is seeded in the constructor and
        /// then changed by one on each prerequisite change event.
        /// </summary>
        private int _operationalPrerequisitesUnmet;

        #endregion
        #region Events

        public event EventHandler<EventArgs> HealthChanged;
        public event EventHandler<EventArgs> Destroyed;
        public event EventHandler<EventArgs> BecameOperational;
        public event EventHandler<EventArgs> BecameNonOperational;
        /// <summary>
        /// Note: Gets raised when a crewman enters this part.
        /// There may already be other crew present at this time.
        /// </summary>
        public event Action<Crewman> CrewmanEntered;
        /// <summary>
        /// Note: Gets raised when a crewman leaves this part.
        /// There may remain other crew present after this event occurs.
        /// </summary>
        public event Action<Crewman> CrewmanLeft;
        public event EventHandler<EventArgs> Matched;
        public event EventHandler<EventArgs> Unmatched;

        #endregion
        #region Fields and Properties
        #region Public

        /// <summary>
        /// All <see cref="PartComponent"/>s on this <see cref="Part"/>,
        /// keyed by their <see cref="PartComponentRules.ID"/>.
        /// </summary>
        public ReadOnlyDictionary<string, PartComponent> Components { get; private set; }

        /// <summary>
        /// A part counts as alive only while it belongs to a ship that is attached to a game.
        /// </summary>
        bool ITarget.IsAlive => Ship?.Game != null;

        /// <summary>
        /// Gets and sets this part's current health. Value will be clamped
        /// between 0 and <see cref="PartRules.MaxHealth"/>. When the health
        /// reaches 0 the <see cref="Part"/> will have been destroyed and it
        /// will be queued for removal.
        /// <para>
        /// This isn't typically modified by the caller; it's generally
        /// modified by some <see cref="PartComponent"/>, usually in response
        /// to damage, repair, or operational state.
        /// </para>
        /// </summary>
        public int Health {
            get => p_health;
            set {
                var minHP = 0;
                // Out-of-range values are clamped before the comparison, so with MaxHealth 100,
                // setting 150 stores 100, and setting -5 while already at 0 raises nothing.
                value = Mathx.Clamp(value, minHP, Rules.MaxHealth);
                if (value != p_health) {
                    var oldValue = p_health;
                    p_health = value;
                    // Fires only on a real change; reaching 0 also runs destruction inside
                    // OnHealthChanged.
                    OnHealthChanged(oldValue, p_health);
                }
            }
        }
        private int p_health;

        /// <summary>
        /// Indicates whether this part is destroyed (has zero health).
        /// </summary>
        public bool IsDestroyed => Health == 0;

        /// <summary>
        /// The fraction of this part that has been destroyed.
        /// </summary>
        public float DamageFraction => 1f - ((float)Health / (float)Rules.MaxHealth);

        /// <summary>
        /// The cost in dollars to repair this part to full health.
        /// </summary>
        public int CostToRepair
            => (int)Math.Ceiling(DamageFraction * Rules.FractionalCostToRepair * Rules.Cost);

        /// <summary>
        /// Indicates whether the part is currently operational.
        /// </summary>
        public bool IsOperational => _operationalEnabled && AreOperationalPrerequisitesMet;

        /// <summary>
        /// Indicates whether the part's operational prerequisites are met.
        /// Note this doesn't preclude the part being non-operational (see
        /// <see cref="IOperationalPrerequisite.IsRequiredForWholePartOperation"/>).
        /// </summary>
        public bool AreOperationalPrerequisitesMet => _operationalPrerequisitesUnmet == 0;

        /// <summary>
        /// Gets the crew currently in this PartRules.
        /// </summary>
        public ReadOnlyCollection<Crewman> CrewPresent { get; private set; }

        /// <summary>
        /// Gets the <see cref="BlueprintPart"/> that this part corresponds to
        /// while in a blueprints-match-mode, or null if there is no such blueprint part.
        /// </summary>
        public BlueprintPart MatchingBlueprintPart { get; private set; }

        /// <summary>
        /// Set to true by SelfDestruct, both before its delay and again just before health is
        /// zeroed; this class never clears it.
        /// </summary>
        public bool SuppressDestroyedPartCreation { get; private set; }

        public bool SpawnedFromDestroyed { get; }

        /// <summary>
        /// IsPathContiguousWith treats a null set on either part as not contiguous.
        /// </summary>
        public ContiguousPathSet ContiguousPathSet { get; set; }

        #endregion
        #region Internal (Game Power)

        /// <summary>
        /// These ITarget values come from the ship's physics body, so every part of one ship
        /// reports the same velocity and center of mass.
        /// </summary>
        Vector2D ITarget.WorldVelocity =>
            (Vector2D)Ship.Physics.Body.LinearVelocity;

        Angle ITarget.AngularVelocity =>
            (Angle)Ship.Physics.Body.AngularVelocity;

        Vector2D ITarget.WorldCenterOfMass =>
            (Vector2D)Ship.Physics.Body.WorldCenter;

        /// <summary>
        /// Damping is reported only while the ship's thrusters produce zero thrust; otherwise
        /// targeting sees no drag.
        /// </summary>
        float ITarget.LinearDrag => Ship.Thrusters.HasZeroThrust ?
            Ship.Physics.Body.LinearDamping : 0;

        float ITarget.AngularDrag => Ship.Thrusters.HasZeroThrust ?
            Ship.Physics.Body.AngularDamping : 0;

        #endregion
        #endregion
        #region Constructors

        public Part(PartRules rules, IntVector2D loc, int rot, bool spawnedFromDestroyed,
            bool defaultToMinHealth)
            : base(rules, loc, rot) {
            SpawnedFromDestroyed = spawnedFromDestroyed;
            Components = new ReadOnlyDictionary<string, PartComponent>(_components);
            CrewPresent = _crewPresent.AsReadOnly();
            // The min-health option starts at 1, not 0, so a new part is never born destroyed.
            // Writing the backing field directly raises no HealthChanged event.
            p_health = defaultToMinHealth ? 1 : Rules.MaxHealth;

            foreach (var compRules in rules.Components.Values) {
                var comp = compRules.CreateComponent(this);
                // The component is keyed by the ID of its own rules, which comes back from
                // CreateComponent.
                _components.Add(comp.Rules.ID, comp);

                foreach (var compType in compRules.ComponentTypes) {
                    if (!_componentsByType.TryGetValue(compType, out var list)) {
                        _componentsByType.Add(compType, list = new List<PartComponent>());
                    }
                    list.Add(comp);
                }

                // Only prerequisites flagged as required for whole-part operation affect the unmet
                // count; the others are neither subscribed nor counted.
                if (comp is IOperationalPrerequisite prereq && prereq.IsRequiredForWholePartOperation) {
                    prereq.PrerequisiteMetChanged += OnOperationalPrereqChanged;
                    // Seeds the count from the prerequisite's current state, so a part whose
                    // prerequisites all start met begins with zero unmet.
                    if (!prereq.IsPrerequisiteMet) {
                        _operationalPrerequisitesUnmet++;
                    }
                }
            }
        }

        public Part(GenericSerialReader reader, int id, IDictionary<int, Part> partsById)
            : this(ZennoVikApp.Rules.GetShipRules(reader.Read<string>("ShipRulesID"))
                    .GetPartByID(reader.Read<string>("RulesID")),
                reader.Read<IntVector2D>("Location"),
                reader.Read<int>("Rotation"),
                reader.ReadOptional<bool>("SpawnedFromDestroyed", false),
                false) {
            if (reader == null) { throw new ArgumentNullException("reader"); }

            // Reverses the offset that WriteTo adds for the current rotation, so a saved part
            // reloads at the same Location.
            Location -= Rules.GetSaveLocationOffset(Rotation);
            // The map is optional; if given, the id must be new, or Add throws.
            partsById?.Add(id, this);

            ReadFrom(reader, null);

            // Stored health is rescaled to the current MaxHealth and truncated. For example, saved
            // 25 of 50 with a current MaxHealth of 80 gives a scale of 1.6 and health 40. Missing
            // values default to full health.
            var healthNumerator = reader.ReadOptional<int>("HealthNumerator", Rules.MaxHealth);
            var healthDenominator = reader.ReadOptional<int>("HealthDenominator", Rules.MaxHealth);
            var healthScale = (float)Rules.MaxHealth / (float)healthDenominator;
            // This goes through the property, so any value other than the constructor's full
            // health raises HealthChanged, and 0 also runs destruction.
            Health = (int)(healthNumerator * healthScale);

            // Only components with save state and a saved entry are restored; the rest keep the
            // state they got at construction.
            foreach (var comp in _components.Values) {
                if (comp.HasSaveState && reader.HasValueAt("Components/" + comp.Rules.ID)) {
                    comp.ReadFrom(reader.GetReaderAtPath("Components/" + comp.Rules.ID));
                }
            }
        }

        /// <summary>
        /// Loads without registering the part in an id map.
        /// </summary>
        public Part(GenericSerialReader reader)
            : this(reader, 0, null) {
        }

        #endregion
        #region Methods
        #region Public/Internal

        /// <summary>
        /// Called by the ship when a crewman enters this part.
        /// </summary>
        public void OnCrewmanEntered(Crewman crewman) {
            if (crewman == null) { throw new ArgumentNullException("crewman"); }

            // The ship must pair this call with OnCrewmanLeft to keep CrewPresent accurate.
            _crewPresent.Add(crewman);
            CrewmanEntered?.Invoke(crewman);
        }

        /// <summary>
        /// Called by the ship when a crewman leaves this part.
        /// </summary>
        public void OnCrewmanLeft(Crewman crewman) {
            if (crewman == null) { throw new ArgumentNullException("crewman"); }

            // Remove does nothing if the crewman is absent, but CrewmanLeft is still raised.
            _crewPresent.Remove(crewman);
            CrewmanLeft?.Invoke(crewman);
        }

        #endregion
        #region GetComponent/GetComponents

        /// <summary>
        /// Returns the first component registered under exactly this type key, or null if none
        /// declared it.
        /// </summary>
        public PartComponent GetComponent(Type type) {
            if (_componentsByType.TryGetValue(type, out var list)) {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// The cast assumes every component listed under typeof(T) is a T, which holds if
        /// ComponentTypes only names types the component actually has.
        /// </summary>
        public T GetComponent<T>() where T : PartComponent {
            if (_componentsByType.TryGetValue(typeof(T), out var list)) {
                return (T)list[0];
            }
            return null;
        }

        /// <summary>
        /// This is an iterator, so the lookup runs only when enumeration starts; an unknown type
        /// yields an empty sequence.
        /// </summary>
        public IEnumerable<PartComponent> GetComponents(Type type) {
            if (_componentsByType.TryGetValue(type, out var list)) {
                for (var i = 0; i < list.Count; ++i) {
                    yield return list[i];
                }
            }
        }

        public IEnumerable<T> GetComponents<T>() where T : PartComponent {
            if (_componentsByType.TryGetValue(typeof(T), out var list)) {
                for (var i = 0; i < list.Count; ++i) {
                    yield return (T)list[i];
                }
            }
        }

        #endregion
        #region GodPower Methods

        /// <summary>
        /// Doors come from every door location around this part's rectangle; locations where the
        /// ship has no door return null and are skipped.
        /// </summary>
        public IEnumerable<Door> GetDoors() {
            foreach (var doorLoc in DoorsManager.GetAllDoorLocationsFor(Rect)) {
                var door = Ship.Doors[doorLoc];
                if (door != null) {
                    yield return door;
                }
            }
        }

        /// <summary>
        /// Returns the speed at which a crewman moves either towards or
        /// away from this part.
        /// </summary>
        /// <param name="congestion">
        /// 0 to have the uncongested speed returned, 1 to have the congested
        /// speed returned, a fraction to have an interpolated speed returned.
        /// </param>
        public float GetCrewSpeedFactor(float congestion) {
            // Interpolates between the two rule speeds. For example, factors of 1.0 and 0.5 with
            // congestion 0.5 give 0.75.
            return Mathx.Lerp(Rules.CrewSpeedFactor, Rules.CrewCongestedSpeedFactor, congestion);
        }

        /// <summary>
        /// The flag is set at once, then a random delay between the two times is awaited on the
        /// game clock. Being async void, the caller gets nothing to await.
        /// </summary>
        public async void SelfDestruct(Time minTime, Time maxTime) {
            SuppressDestroyedPartCreation = true;
            var time = App.Rand.Time(minTime, maxTime);
            await Ship.Game.Clock.UntilElapsed(time);

            // After the delay the part may have left its ship, in which case nothing more happens.
            if (Ship != null) {
                // Each occupied physical cell to the left receives an impulse in negative x at its
                // cell center, converted to world space, pushing neighbours away from this part.
                var hori = GetAdjacentCells(PartRectType.Physical, AdjacencyFlags.Left)
                    .Where(c => Ship.Parts.HasPartAt(c, PartRectType.Physical));

                foreach (var cell in hori) {
                    Ship.Physics.Body.ApplyLinearImpulse(
                        new Vector2D(-Ship.Rules.SelfDestructForce, 0),
                        Ship.TransformPointToWorld((Vector2D)cell + Vector2D.Half));
                }

                hori = GetAdjacentCells(PartRectType.Physical, AdjacencyFlags.Right)
                    .Where(c => Ship.Parts.HasPartAt(c, PartRectType.Physical));

                foreach (var cell in hori) {
                    Ship.Physics.Body.ApplyLinearImpulse(
                        new Vector2D(Ship.Rules.SelfDestructForce, 0),
                        Ship.TransformPointToWorld((Vector2D)cell + Vector2D.Half));
                }

                // Top neighbours are pushed in negative y and bottom ones in positive y, mirroring
                // the left and right cases.
                var vert = GetAdjacentCells(PartRectType.Physical, AdjacencyFlags.Top)
                    .Where(c => Ship.Parts.HasPartAt(c, PartRectType.Physical));

                foreach (var cell in vert) {
                    Ship.Physics.Body.ApplyLinearImpulse(
                        new Vector2D(0, -Ship.Rules.SelfDestructForce),
                        Ship.TransformPointToWorld((Vector2D)cell + Vector2D.Half));
                }

                vert = GetAdjacentCells(PartRectType.Physical, AdjacencyFlags.Bottom)
                    .Where(c => Ship.Parts.HasPartAt(c, PartRectType.Physical));

                foreach (var cell in vert) {
                    Ship.Physics.Body.ApplyLinearImpulse(
                        new Vector2D(0, Ship.Rules.SelfDestructForce),
                        Ship.TransformPointToWorld((Vector2D)cell + Vector2D.Half));
                }
                SuppressDestroyedPartCreation = true;
                // Zeroing health through the property triggers the destroyed effect and the
                // Destroyed and HealthChanged events.
                Health = 0;
            }
        }

        #endregion
        #region Serialization

        /// <summary>
        /// Keys written here must match those read by the reader constructor, including the
        /// optional SpawnedFromDestroyed and health keys.
        /// </summary>
        public override void WriteTo(GenericSerialWriter writer,
           ProgressTracker pt = null) {
            writer.Write("ShipRulesID", Rules.ShipRules.ID);
            writer.Write("RulesID", Rules.IDString);
            // The location is shifted by a rotation-dependent offset; the reader constructor
            // subtracts the same offset.
            writer.Write("Location", Location + Rules.GetSaveLocationOffset(Rotation));
            writer.Write("Rotation", Rotation);
            writer.Write("SpawnedFromDestroyed", SpawnedFromDestroyed);

            base.WriteTo(writer, pt);

            // Health is saved with the MaxHealth current at save time, so loading can rescale it
            // if MaxHealth later changes.
            writer.Write("HealthNumerator", Health);
            writer.Write("HealthDenominator", Rules.MaxHealth);

            // Each component with save state writes under its own path keyed by its rule ID, which
            // is the same path the reader looks for.
            foreach (var k in _components.Values) {
                if (k.HasSaveState) {
                    k.WriteTo(writer.GetWriterAtPath("Components/" + k.Rules.ID));
                }
            }
        }

        #endregion
        #region Internal (Uncategorized)

        /// <summary>
        /// Records the blueprint part before raising Matched, so handlers can read
        /// MatchingBlueprintPart.
        /// </summary>
        public void OnMatched(BlueprintPart matchingPart) {
            MatchingBlueprintPart = matchingPart;
            Matched?.Invoke(this, EventArgs.Empty);
        }

        public void OnUnmatched() {
            MatchingBlueprintPart = null;
            Unmatched?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Delegates entirely to each component; what maximum means is up to each component.
        /// </summary>
        public void InitializeToMax() {
            foreach (var comp in _components.Values) {
                comp.InitializeToMax();
            }
        }
        #endregion
        #region Private (Helpers)

        bool ITarget.IsEnemiesWith(Ship ship) {
            // Enemy status is that of the owning ship, not the part itself.
            return Ship.IsEnemiesWith(ship);
        }

        /// <summary>
        /// Returns true if a crewman in this part can safely path
        /// to the entered part, without blockage
        /// </summary>
        public bool IsPathContiguousWith(Part part) {
            // True only when both parts are on the same ship, both have a path set, and the sets
            // share a contiguity number.
            return part.Ship == Ship &&
                    part.ContiguousPathSet != null &&
                    ContiguousPathSet != null &&
                    part.ContiguousPathSet.ContiguityNumber == ContiguousPathSet.ContiguityNumber;
        }

        /// <summary>
        /// Called when <see cref="Health"/> changes.
        /// </summary>
        /// <param name="oldValue">The Health value before the change.</param>
        /// <param name="newValue">The Health value after the change.</param>
        private void OnHealthChanged(int oldValue, int newValue) {
            // The destroyed effect is played before Destroyed is raised, and HealthChanged fires
            // last on every change.
            if (newValue == 0) {
                OnDestroyed();
                Destroyed?.Invoke(this, EventArgs.Empty);
            }
            HealthChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forwards the attach to every component, in dictionary enumeration order.
        /// </summary>
        protected override void OnComponentAttached(Halfling.Scene.Dim2.Node node) {
            foreach (var comp in _components.Values) {
                comp.OnPartAttached();
            }
        }

        protected override void OnComponentDetaching(Halfling.Scene.Dim2.Node node) {
            foreach (var comp in _components.Values) {
                comp.OnPartDetaching();
            }
        }

        /// <summary>
        /// Operational events are raised here only when prerequisites are met; otherwise the
        /// prerequisite handler raises them later, once the count reaches zero.
        /// </summary>
        protected override void OnComponentActivated() {
            _operationalEnabled = true;
            if (AreOperationalPrerequisitesMet) {
                BecameOperational?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnComponentDeactivated() {
            _operationalEnabled = false;
            if (AreOperationalPrerequisitesMet) {
                BecameNonOperational?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Events fire only on the edge transitions of the count while enabled. For example, with
        /// two unmet, the first met change gives 1 and no event, and the second gives 0 and
        /// BecameOperational. A change from 0 to 1 gives BecameNonOperational.
        /// </summary>
        private void OnOperationalPrereqChanged(object sender, EventArgs e) {
            var prereq = (IOperationalPrerequisite)sender;
            if (prereq.IsPrerequisiteMet) {
                _operationalPrerequisitesUnmet--;
                if (_operationalPrerequisitesUnmet == 0 && _operationalEnabled) {
                    BecameOperational?.Invoke(this, EventArgs.Empty);
                }
            } else {
                _operationalPrerequisitesUnmet++;
                if (_operationalPrerequisitesUnmet == 1 && _operationalEnabled) {
                    BecameNonOperational?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void OnDestroyed() {
            // The effect plays at the part's world-space center, with the body's velocity at that
            // point so it moves with a spinning ship.
            var center = Ship.TransformPointToWorld(Rect.Center);
            var linVel = (Vector2D)Ship.Physics.Body.GetLinearVelocityFromWorldPoint(center);

            Rules.DestroyedEffects?.PlayOneShot(Ship.Game, center,
                Ship.TransformRotationToWorld(Direction), linVel);
        }

        protected override bool ShipHasDoorAt(IntVector2D cell, TravelDirection dir) {
            // Door lookup for the base class is delegated to the ship's door map, by cell and
            // travel direction.
            return Ship.Doors.HasDoorAt(cell, dir);
        }

        #endregion
        #endregion
    }
}
