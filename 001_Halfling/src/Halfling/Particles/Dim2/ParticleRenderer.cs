using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Drawables;
using Halfling.Serialization;
using System;
using System.Collections.Generic;

namespace Halfling.Particles.Dim2
{
    /// <summary>
    /// Represents a serializable ParticleRenderer in 2D space.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial class ParticleRenderer
    {
        /// <summary>
        /// Calculates the axis-aligned bounding box of the specified Particles using this ParticleRenderer's settings.
        /// </summary>
        /// <param name="particles">The particles to calculate a bounding box for. This value cannot be <c>null</c>.</param>
        /// <returns>The bounding box of the specified Particles once they are drawn, or <c>null</c> if there are no particles.</returns>
        /// <exception cref="ArgumentNullException">The specified particles value is <c>null</c>.</exception>
        public Rect? CalculateBounds(List<Particle> particles)
        {
            if (particles == null)
            {
                throw new ArgumentNullException("particles");
            }

            if (particles.Count == 0)
            {
                return null;
            }

            Vector2D sizeBase;
            if (Sprite != null)
            {
                sizeBase = Sprite.Size * 0.5f;
            }
            else
            {
                sizeBase = Vector2D.Half;
            }

            float left = float.MaxValue;
            float right = float.MinValue;
            float top = float.MaxValue;
            float bottom = float.MinValue;

            int particleCount = particles.Count;
            for (int i = 0; i < particleCount; i++)
            {
                Particle particle = particles[i];
                Vector2D particleScale = particle.Scale;
                float x = sizeBase.X * particleScale.X;
                float y = sizeBase.Y * particleScale.Y;

                float radius = (float)Math.Sqrt(x * x + y * y);

                Vector2D location = particle.Location;
                left = Math.Min(location.X - radius, left);
                right = Math.Max(location.X + radius, right);
                top = Math.Min(location.Y - radius, top);
                bottom = Math.Max(location.Y + radius, bottom);
            }

            return Rect.FromEdges(left, top, right, bottom);
        }

        /// <summary>
        /// Draws the specified Particles using this ParticleRenderer's settings.
        /// </summary>
        /// <param name="particles">the Particles to draw. This value cannot be <c>null</c>.</param>
        /// <exception cref="ArgumentNullException">The specified particles value it <c>null</c>.</exception>
        public void DrawParticles(List<Particle> particles)
        {
            if (particles == null)
            {
                throw new ArgumentNullException("particles");
            }

            if (particles.Count == 0)
            {
                return;
            }

            Vector2D baseSize;
            Rect uvRect;
            Color spriteColor;
            if (Sprite != null)
            {
                baseSize = Sprite.Size;
                uvRect = Sprite.UVRect;
                spriteColor = Sprite.VertexColor;
            }
            else
            {
                baseSize = Vector2D.One;
                uvRect = Rect.Zero;
                spriteColor = Color.White;
            }

            Quad quad = new Quad(Rect.Zero, uvRect);
            quad.SetZ(DrawDepth);
            
            App.Graphics.SetToMaterial(Sprite);
            int count = particles.Count;
            for (int i = 0; i < count; i++)
            {
                Particle particle = particles[i];
                
                Vector2D size = baseSize * particle.Scale;
                Rect rect = new Rect(particle.Location - (size * 0.5f), size);

                quad.SetPosition(rect, particle.Rotation);
                quad.SetColor(particle.Color * spriteColor);
                App.Graphics.Draw(ref quad);
            }
        }
    }
}
