using System;

namespace ZennoVik.Ships.Parts
{
    /// <summary>
    /// Interface for a part component's operational prerequisite. 
    /// 
    /// For example: if a thruster requires fuel to run, it will have a 
    /// fuel-checking prerequisite that subscribes to the PrerequisiteMetChanged 
    /// event of a fuel operational prerequisite.
    /// </summary>
    internal interface IOperationalPrerequisite
    {
        event EventHandler<EventArgs> PrerequisiteMetChanged;

        /// <summary>
        /// Whether the prerequisite is met
        /// </summary>
        bool IsPrerequisiteMet { get; }

        /// <summary>
        /// Whether the prerequisite is anticipated to be met
        /// </summary>
        bool IsPrerequisiteAnticipated { get; }

        /// <summary>
        /// Whether this is required for the whole part to be operational
        /// </summary>
        bool IsRequiredForWholePartOperation { get; }
    }
}
