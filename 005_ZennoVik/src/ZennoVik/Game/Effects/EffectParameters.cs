/*
 * Per-instance values that a running effect can read and watch, namely intensity, inherited
 * velocity and beam length. Each setter stores the new value and raises its matching event only
 * when the value differs, so assigning the current value again notifies no one. Handlers run
 * synchronously after the field is updated, so they read the new value.
 */
using System;
using System.Runtime.CompilerServices;
using Halfling.Geometry;

namespace ZennoVik.Game.Effects
{
    internal class EffectParameters
    {
        public event EventHandler<EventArgs> IntensityChanged;
        public event EventHandler<EventArgs> InheritVelocityChanged;
        public event EventHandler<EventArgs> BeamLengthChanged;

        /// <summary>
        /// Starts at full intensity, which makes a fresh parameter set neutral.
        /// </summary>
        private float p_intensity = 1f;
        public float Intensity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (p_intensity);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // Exact comparison, so even a tiny float change raises the event.
                if (value != p_intensity)
                {
                    p_intensity = value;
                    IntensityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private Vector2D p_inheritVelocity;
        public Vector2D InheritVelocity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (p_inheritVelocity);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (value != p_inheritVelocity)
                {
                    p_inheritVelocity = value;
                    InheritVelocityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// GameEffect uses this length to build the beam segment when measuring distance.
        /// </summary>
        private float p_beamLength = 100f;
        public float BeamLength
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (p_beamLength);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (value != p_beamLength)
                {
                    p_beamLength = value;
                    BeamLengthChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
