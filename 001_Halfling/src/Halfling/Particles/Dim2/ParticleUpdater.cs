/*
 * Advances a list of 2D particles by one time step and sets each particle's colour by
 * interpolating along a colour sequence according to how far through its lifetime the particle is.
 * The acceleration settings are kept as a vector, a direction and a magnitude, and each setter
 * updates the other forms so the three stay consistent. UpdateParticles computes the per-step
 * deltas and drag factors once, then moves, rotates, scales, recolours and ages every particle in
 * place.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Collections.Generic;

namespace Halfling.Particles.Dim2
{
    /// <summary>
    /// Represents a serializable ParticleUpdater in 2D space.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial class ParticleUpdater
    {
        #region Acceleration

        /// <summary>
        /// Gets or sets the acceleration of Particles.
        /// </summary>
        [Serialize(Optional = true)]
        public Vector2D Acceleration
        {
            get
            {
                return p_acceleration;
            }
            set
            {
                p_acceleration = value;
                // Caching direction and magnitude here keeps the other two setters correct, since
                // each rebuilds the vector from the stored half it does not replace.
                p_accelerationDirection = value.Direction;
                p_accelerationMagnitude = value.Magnitude;
            }
        }

        /// <summary>
        /// Gets or sets the acceleration direction of Particles.
        /// </summary>
        [Serialize(Optional = true)]
        public Direction AccelerationDirection
        {
            get
            {
                return p_accelerationDirection;
            }
            set
            {
                p_accelerationDirection = value;
                // The vector is rebuilt from the new direction and the stored magnitude, so with a
                // magnitude of 0 the acceleration stays zero whatever the direction.
                p_acceleration = Vector2D.FromAngle(value) * p_accelerationMagnitude;
            }
        }

        /// <summary>
        /// Gets or sets the acceleration magnitude, in units/second^2
        /// </summary>
        [Serialize(Optional = true)]
        public float AccelerationMagnitude
        {
            get
            {
                return p_accelerationMagnitude;
            }
            set
            {
                p_accelerationMagnitude = value;
                p_acceleration = Vector2D.FromAngle(p_accelerationDirection) * value;
            }
        }
        #endregion
        #region Colors

        /// <summary>
        /// Gets or sets the Color sequence of Particles.
        /// </summary>
        [Serialize(Optional = true)]
        public Color[] Colors
        {
            get
            {
                return p_colors;
            }
            set
            {
                // UpdateParticles indexes this array and derives a colour count from it, so an
                // empty array is rejected here.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (value.Length == 0)
                {
                    throw new ArgumentException("The length of the specified Colors array must be at least 1.", "value");
                }

                p_colors = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleUpdater"/> class.
        /// </summary>
        public ParticleUpdater()
        {
            // The default sequence keeps the colour white and fades alpha from 1 to 0 over the
            // particle's lifetime.
            p_colors = new Color[] { new Color(1, 1, 1, 1), new Color(1, 1, 1, 0) };

            // A drag factor of 1 means no loss, because 1 raised to any number of seconds is still
            // 1.
            DragFactor = 1;
            RotationDragFactor = 1;
            ScaleDragFactor = 1;
        }

        /// <summary>
        /// Updates the specified Particles.
        /// </summary>
        /// <param name="deltaTime">The amount to change the Particles by, in seconds.</param>
        /// <param name="particles">The Particles to update. This value cannot be <c>null</c>.</param>
        /// <exception cref="ArgumentNullException">The specified particles value is <c>null</c>.</exception>
        public void UpdateParticles(Time deltaTime, List<Particle> particles)
        {
            if (particles == null)
            {
                throw new ArgumentNullException("particles");
            }

            // Pre-Calculate values, since they're used multiple times.
            float totalSeconds = (float)deltaTime;
            Vector2D accelerationDeltaBase = Acceleration * totalSeconds;
            Angle rotationAccelerationDeltaBase = RotationAcceleration * totalSeconds;
            Vector2D scaleAccelerationDeltaBase = ScaleAcceleration * totalSeconds;
            // Drag is treated as a per-second multiplier raised to the elapsed seconds, so decay
            // does not depend on step size; for example, a factor of 0.25 over 0.5 s gives 0.5.
            float dragFactor = Mathx.Pow(DragFactor, totalSeconds);
            float rotationDragFactor = Mathx.Pow(RotationDragFactor, totalSeconds);
            float scaleDragFactor = Mathx.Pow(ScaleDragFactor, totalSeconds);
            Color[] colors = Colors;
            int colorCount = colors.Length;
            int lastColorIndex = colorCount - 1;
            // With a single colour lastColorIndex is 0, so this floor of 1 avoids a division by
            // zero below.
            int colorFractionCount = Math.Max(lastColorIndex, 1);

            int particleCount = particles.Count;
            for (int i = 0; i < particleCount; i++)
            {
                Particle particle = particles[i];

                // Update the speed values
                particle.Location += particle.Velocity * totalSeconds;
                // Location is moved with the old velocity before drag and acceleration are
                // applied, and rotation and scale follow the same order.
                particle.Velocity = (particle.Velocity * dragFactor) + accelerationDeltaBase;
                particle.Rotation += particle.RotationVelocity * totalSeconds;
                particle.RotationVelocity = (particle.RotationVelocity * rotationDragFactor) + rotationAccelerationDeltaBase;
                particle.Scale += particle.ScaleVelocity * totalSeconds;
                // Scale velocity may drive scale negative, so each axis is clamped at 0.
                particle.Scale.X = Math.Max(particle.Scale.X, 0);
                particle.Scale.Y = Math.Max(particle.Scale.Y, 0);
                particle.ScaleVelocity = (particle.ScaleVelocity * scaleDragFactor) + scaleAccelerationDeltaBase;

                // Update Color
                float ageFraction = Mathx.Clamp01(particle.Age / particle.Lifetime);
                // With 3 colours and ageFraction 0.75, begin is 1, end is 2, fractionDelta is 0.5
                // and fraction is 0.75 % 0.5 * 2 = 0.5, halfway between colors[1] and colors[2];
                // at ageFraction 1, begin is 2 and end wraps to 0, but fraction is 0, so the
                // result is colors[2].
                int beginColorIndex = (int)(ageFraction * lastColorIndex);
                int endColorIndex = (beginColorIndex + 1) % colorCount;

                Color beginColor = colors[beginColorIndex];
                Color endColor = colors[endColorIndex];
                float fractionDelta = 1 / (float)colorFractionCount;
                float fraction = ageFraction % fractionDelta * colorFractionCount;
                particle.Color = Color.Lerp(beginColor, endColor, fraction);

                // Increase age
                particle.Age += deltaTime;
            }
        }
    }
}
