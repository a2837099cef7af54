using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace ZennoVik.Ships.Parts.Crew
{
  /// <summary>
  /// The rules for a Part which may have crew working at it.
  /// </summary>
  class PartCrewRules : PartComponentRules
  {
    #region Serialized Values

    /// <summary>
    /// The minimum amount of crew required for this part before it gets marked as unstaffed
    /// and the ship begins to take on the same bad effects of the ship being abandoned.
    /// </summary>
    [Serial, PortableHash]
    public int MinCrew;

    /// <summary>
    /// The work priority for crew doing a job at this part,
    /// for crew members that are the first staffing this part.
    /// </summary>
    [Serial, PortableHash]
    public float FirstCrewJobPriority;

    /// <summary>
    /// The work priority for crew doing a job at this part for crew members
    /// who are not the first staffing the part.
    /// NOTE: For jobs at Systems, if the crew prioritizes this, they will remove
    /// other crew from the job to work it instead.
    /// </summary>
    [Serial, PortableHash]
    public float AdditionalCrewJobPriority;
    
    /// <summary>
    /// The work priority for crew who are cross-training here and do
    /// not have non-zero work priority in skills.
    /// </summary>
    [Serial, PortableHash]
    public float FullCrewJobPriority;

    /// <summary>
    /// Check if there is a prereq that must be fulfilled prior to anyone crewing this part.
    /// </summary>
    [Serial(Optional=true), PortableHash]
    public string PrerequisiteBeforeCrewing;

    /// <summary>
    /// Specific points in our scene that crew members can go to for crewing.
    /// Most things should use their default CrewLocations, which are their origin plus their crewing offset.
    /// </summary>
	  [Serial(Optional=true), PortableHash]
    public Vector2D[] CrewDestinations;
    
    [Serial(Optional=true), PortableHash]
    public string[] CrewLocations;

	  #endregion Serialized Values

    #region Operations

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

    #endregion Operations
  }
}
