/*
 * Makes a part's operation depend on having at least MinCrew crewmen arrived, tracked by a crew
 * job that is registered with the ship while the part is attached. One state is exposed through
 * three interfaces: an operational prerequisite, an indicator shown while crew is short, and a
 * toggle that is on while crewed. All three are signalled by one event, fed by the job's gained
 * and lost events. With MinCrew of zero or less no job exists and every crew check reports
 * satisfied. The job state is saved under its own path, and InitializeToMax places starting crew.
 */
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using ZennoVik.Ships.Parts.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable SA1600 // Elements should be documented

namespace ZennoVik.Ships.Parts.Crew
{
    [ReflectiveSerializable(Explicit = true), SerialDerivedType(TypeName = "PartCrew")]
    internal partial class PartCrewRules : PartComponentRules
    {
        [Serial]
        public int MinCrew;

        [Serial]
        public float FirstCrewJobPriority;

        [Serial]
        public float AdditionalCrewJobPriority;

        [Serial]
        public float FullCrewJobPriority;

        [Serial(Optional = true)]
        public string PrerequisiteBeforeCrewing;

        /// <summary>
        /// Positions in rules space, handed out in order to the starting crewmen; any crewmen
        /// beyond the array go to the part's center.
        /// </summary>
        [Serial(Optional = true)]
        public Vector2D[] CrewDestinations;

        // Where crew can be physically located
        [Serial(Optional = true)]
        public string[] CrewLocations;
    }

    internal partial class PartCrewRules
    {
        public override IEnumerable<Type> ComponentTypes
        {
            get
            {
                yield return typeof(PartCrew);
            }
        }

        public override PartComponent CreateComponent(Part part)
        {
            return new PartCrew(part, this);
        }
    }

    internal partial class PartCrew : PartComponent, IOperationalPrerequisite, IIndicatorSource, IPartComponentToggle
    {
        private readonly PartCrewJob _crewJob;
        private readonly IOperationalPrerequisite _prerequisiteBeforeCrewing;

        public PartCrew(Part part, PartCrewRules rules)
            : base(part, rules)
        {
            Rules = rules;

            // With MinCrew zero or less no job is made, and the checks below treat the null job as
            // enough crew.
            if (rules.MinCrew > 0)
            {
                _crewJob = new PartCrewJob(this);

                _crewJob.GainedMinCrew += OnGainedMinCrew;
                _crewJob.LostMinCrew += OnLostMinCrew;
            }

            if (rules.PrerequisiteBeforeCrewing != null)
            {
                _prerequisiteBeforeCrewing = (IOperationalPrerequisite)
                    part.Components[rules.PrerequisiteBeforeCrewing];
            }
        }

        public PartCrewRules Rules { get; }

        // Operational

        public bool IsPrerequisiteMet => HasMinCrew;

        /// <summary>
        /// Counts assigned crew, including those still on the way, whereas HasMinCrew counts
        /// arrived crew. With MinCrew 2, two assigned and one arrived, this is true and HasMinCrew
        /// is false.
        /// </summary>
        public bool IsPrerequisiteAnticipated =>
            _crewJob == null || !(_crewJob.AssignedCrew.Count < Rules.MinCrew);

        public bool HasMinCrew =>
            _crewJob == null || !(_crewJob.ArrivedCrew.Count < Rules.MinCrew);

        /// <summary>
        /// A null prerequisite counts as anticipated.
        /// </summary>
        public bool IsPrerequisiteBeforeCrewingAnticipated =>
            _prerequisiteBeforeCrewing == null || _prerequisiteBeforeCrewing.IsPrerequisiteAnticipated;

        public bool IsRequiredForWholePartOperation => true;

        public override bool HasSaveState => true;

        // Component

        public override void WriteTo(GenericSerialWriter writer)
        {
            base.WriteTo(writer);
            // Skipped when there is no job; the path key must match the one used in ReadFrom.
            _crewJob?.WriteTo(writer.GetWriterAtPath("CrewJob"));
        }

        public override void ReadFrom(GenericSerialReader reader)
        {
            base.ReadFrom(reader);
            _crewJob?.ReadFrom(reader.GetReaderAtPath("CrewJob"));
        }

        public override void OnPartAttached()
        {
            if (_crewJob != null)
            {
                Ship.Jobs.AddJob(_crewJob);
            }
        }

        public override void OnPartDetaching()
        {
            if (_crewJob != null)
            {
                Ship.Jobs.RemoveJob(_crewJob);
            }
        }

        /// <summary>
        /// Places up to MinCrew crewmen. With MinCrew 2 and one destination, the first crewman goes
        /// to the transformed destination and the second goes to LocalCenter.
        /// </summary>
        public override void InitializeToMax()
        {
            var destinations = 0;

            foreach (var crewman in FindInitialCrewmen())
            {
                var destination = Rules.CrewDestinations != null && destinations < Rules.CrewDestinations.Length ?
                    Part.TransformPointFromRules(
                        Rules.CrewDestinations[destinations++]) :
                    Part.LocalCenter;

                crewman.SetLocation(destination, false, true);
            }
        }

        /// <summary>
        /// With no job this yields a single null entry.
        /// </summary>
        public override IEnumerable<Job> GetJobs()
        {
            yield return _crewJob;
        }

        private IEnumerable<Crewman> FindInitialCrewmen()
        {
            // Walks the ship's crew in list order and lazily yields those whose current part has
            // crew capacity, stopping after MinCrew matches.
            for (
                int found = 0, i = 0;
                i < Ship.Crew.Count && found < Rules.MinCrew;
                i++)
            {
                var crewman = Ship.Crew[i];
                if (crewman.CurrentPart.Rules.CrewCapacity > 0)
                {
                    found++;
                    yield return crewman;
                }
            }
        }
    }

    // IOperationalPrerequisite

    internal partial class PartCrew
    {
        /// <summary>
        /// Raised for both gaining and losing the minimum, so listeners must read the current
        /// state.
        /// </summary>
        public event EventHandler<EventArgs> PrerequisiteMetChanged;

        private void OnGainedMinCrew(object sender, EventArgs e)
        {
            PrerequisiteMetChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnLostMinCrew(object sender, EventArgs e)
        {
            PrerequisiteMetChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// These explicit interface events forward to PrerequisiteMetChanged, so a subscriber to
        /// any of the three interfaces gets the same notifications.
        /// </summary>
        event EventHandler<EventArgs> IIndicatorSource.ShowIndicatorChanged
        {
            add { PrerequisiteMetChanged += value; }
            remove { PrerequisiteMetChanged -= value; }
        }

        event EventHandler<EventArgs> IPartComponentToggle.ToggleChanged
        {
            add { PrerequisiteMetChanged += value; }
            remove { PrerequisiteMetChanged -= value; }
        }

        bool IIndicatorSource.ShowIndicator => !IsPrerequisiteMet;

        bool IPartComponentToggle.IsToggleOn => IsPrerequisiteMet;
    }
}
