using System.Collections.Generic;
using Halfling.Particles.Dim2;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that updates 2D particles.
	/// </summary>
	public partial class ParticleUpdater : Component
	{
		/// <summary>
		/// Gets or sets the bucket of this component's <see cref="Component.Update"/> method.
		/// </summary>
		public new int UpdateBucket
		{
			get { return base.UpdateBucket; }
			set { base.UpdateBucket = value; }
		}

		#region Partial implementation

		#region Update logic

		protected override void Update(SceneRoot root)
		{
			Updater.UpdateParticles(root.Clock.DeltaTime * SpeedFactor, Particles);
			Particles.RemoveAll((p) =>
			{
				if (p.TimeRemaining <= (Time)0.0f)
				{
					p.Recycle();
					return true;
				}
				else
					return false;
			});
		}

		#endregion

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			return new ParticleUpdater(Updater);
		}

		#endregion
	}
}
