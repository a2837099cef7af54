using System;

namespace Halfling.Gui.Components.Toggles;

/// <summary>
/// Defines interface of something that's either on (<c>true</c>) or off (<c>false</c>).
/// </summary>
public interface IToggle
{
    /// <summary>
    /// Triggered when <see cref="IsOn"/> changes.
    /// </summary>
    event EventHandler<System.EventArgs> IsOnChanged;

    /// <summary>
    /// Gets whether this toggle is currently on (<c>true</c>) or off (<c>false</c>).
    /// </summary>
    bool IsOn { get; }
}
