/*
 * Base for particle updaters, holding a serialized name, an enabled switch and an after-init flag.
 * The interface update call returns early unless Enabled is set, and otherwise passes straight to
 * the subclass's UpdateParticles.
 */
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Random;

namespace Halfling.Particles.Updaters
{
    using Serialization;

    [ReflectiveSerialization( Explicit = true )]
    public abstract partial class BaseParticleDataUpdater
    {
        [Serialize( Optional = true )]
        public string Name { get; set; }

        [Serialize( Optional = true )]
        public bool Enabled { get; set; }

        [Serialize( Optional = true )]
        public bool UpdateAfterInit { get; set; }

        public override string ToString()
        {
            // Falls back to the runtime type name when Name is null or empty, so unnamed updaters
            // still show a label.
            if( string.IsNullOrEmpty( Name ) )
                return GetType().Name;
            return Name;
        }

        bool IParticleDataUpdater.AllowMultithreading => AllowMultithreading();

        /// <summary>
        /// Allows multithreaded updates by default; subclasses override this to opt out.
        /// </summary>
        protected virtual bool AllowMultithreading() => true;

        void IParticleDataUpdater.UpdateParticles( ParticleSystemState state, float dt, int startIndex, int count )
        {
            if( !Enabled )
                return;
            UpdateParticles( state, dt, startIndex, count );
        }
    }
}
