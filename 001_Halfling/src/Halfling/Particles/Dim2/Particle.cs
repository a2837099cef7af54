using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Pooling;

namespace Halfling.Particles.Dim2
{
    /// <summary>
    /// Particle in 2-dimensional space.
    /// </summary>
    public partial class Particle
    {
        static Particle()
        {
            ObjectPool<Particle>.Allocator = () => new Particle();

            ObjectPool<Particle>.Deinitializer = p =>
            {
                p.Location = Vector2D.Zero;
                p.Rotation = Direction.Zero;
                p.Scale = Vector2D.One;
                p.Velocity = Vector2D.Zero;
                p.RotationVelocity = Angle.Zero;
                p.ScaleVelocity = Vector2D.One;
                p.Lifetime = Timing.Time.Zero;
                p.Age = Timing.Time.Zero;
                p.Color = Halfling.Graphics.Color.Zero;
            };

        }

        /// <summary>
        /// Releases this Particle object to the global ObjectPool<Particle>, which allows it to be recycled.
        /// </summary>
        public void Recycle()
        {
            ObjectPool<Particle>.Recycle(this);
        }

        /// <summary>
        /// Retrieves a Particle object from the global ObjectPool<Particle>.
        /// </summary>
        public static Particle Alloc()
        {
            return ObjectPool<Particle>.Alloc();
        }

        public Particle()
        {
            Scale = Vector2D.One;
            ScaleVelocity = Vector2D.One;
        }

        /// <summary>
        /// How much time is remaining until the particle is destroyed.
        /// </summary>
        /// <remarks>
        /// This is simply the particle's lifetime minus its age.
        /// </remarks>
        public Timing.Time TimeRemaining { get { return Lifetime - Age; } }
    }
}
