namespace Halfling.Audio;

using Halfling.PortableHashing;
using Halfling.Serialization;

/// <summary>
/// An aggregate of a sound and configurating data to play it.
/// </summary>
[ReflectiveSerializable(Explicit = true)]
[ReflectivePortableHashable]
public class Effect : IEffect, System.IEquatable<Effect>
{
    #region Properties

    /// <summary>
    /// The signal to play.
    /// </summary>
    [Serial(Optional = true)]
    [PortableHash]
    public Sound Sound { get; set; }


    /// <summary>
    /// The relative volume of the signal.
    /// </summary>
    [Serial(Optional = true, DefaultValue = 1f)]
    [PortableHash]
    public float Volume { get; set; }


    /// <summary>
    /// The relative speed of the signal.
    /// </summary>
    [Serial(Optional = true, DefaultValue = 1f)]
    [PortableHash]
    public float Speed { get; set; }


    /// <summary>
    /// A value indicating whether to play the signal with looping enabled or not.
    /// </summary>
    [Serial(Optional = true)]
    [PortableHash]
    public bool Loop { get; set; }

    #endregion Properties


    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="Effect"/> class.
    /// </summary>
    public Effect()
    {
        Volume = 1.0f;
        Speed = 1.0f;
        // Other default values based on the types are fine.
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Effect" /> class.
    /// </summary>
    /// <param name="sound">The sound to play.</param>
    /// <param name="volume">The relative volume.</param>
    /// <param name="speed">The relative speed.</param>
    /// <param name="loop">A value indicating whether to loop the sound.</param>
    public Effect(Sound sound, float volume = 1.0f, float speed = 1.0f, bool loop = false)
    {
        Sound = sound;
        Volume = volume;
        Speed = speed;
        Loop = loop;
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Effect"/> class.
    /// </summary>
    /// <param name="effect">The effect object to copy the values of.</param>
    public Effect(IEffect effect)
    {
        if (effect == null) throw new System.ArgumentNullException("effect");
        Sound = effect.Sound;
        Volume = effect.Volume;
        Speed = effect.Speed;
        Loop = effect.Loop;
    }

    #endregion Construction
    #region Methods

    /// <summary>
    /// Indicates if this object 'is equal' to another one.
    /// </summary>
    /// <param name="obj">The object being compared.</param>
    /// <returns>True if this object equals the other one.</returns>
    public override bool Equals(object obj)
    {
        Effect effect = obj as Effect;
        return (object)effect != null && Equals(effect);
    }


    /// <summary>
    /// Indicates if this object is equal to some other value of the same type.
    /// </summary>
    /// <param name="effect">The other object being compared.</param>
    /// <returns>True if this object equals some other instance of this type.</returns>
    public bool Equals(Effect effect)
    {
        return
            (object)effect != null &&
            ((object)Sound == null ? (object)effect.Sound == null : Sound == effect.Sound) &&
            Volume == effect.Volume &&
            Speed == effect.Speed &&
            Loop == effect.Loop;
    }


    /// <summary>
    /// Computes an integer hash code for use in hashing containers.
    /// </summary>
    /// <returns>A 32-bit hash code.</returns>
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 17;
            hash = hash * 23 + (Sound?.GetHashCode() ?? 0);
            hash = hash * 23 + Volume.GetHashCode();
            hash = hash * 23 + Loop.GetHashCode();
            return hash;
        }
    }


    /// <summary>
    /// Determines whether the specified <see cref="Effect" />s are equal in a type-safe manner.
    /// </summary>
    /// <param name="e1">The left <see cref="Effect" />.</param>
    /// <param name="e2">The right <see cref="Effect" />.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="Effect" />s are equal; otherwise, <c>false</c>.
    /// </returns>
    public static bool operator ==(Effect e1, Effect e2)
    {
        return (object)e1 != null ? e1.Equals(e2) : (object)e2 == null;
    }


    /// <summary>
    /// Determines whether the specified <see cref="Effect" />s are not equal in a type-safe manner.
    /// </summary>
    /// <param name="e1">The left <see cref="Effect" />.</param>
    /// <param name="e2">The right <see cref="Effect" />.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="Effect" />s are not equal; otherwise, <c>false</c>.
    /// </returns>
    public static bool operator !=(Effect e1, Effect e2)
    {
        return !(e1 == e2);
    }

    #endregion Methods
}
