using System;
using Halfling.Particles;
using Halfling.Timing;

namespace Halfling.Scene.Dim2.Particles
{
	/// <summary>
	/// Supports emitting into a <see cref="SceneParticleSystem"/> using a <see cref="ParticleEmitter"/>.<para />
	/// 
	/// Since <see cref="ParticleEmitterDef.EmitPerSec">emission</see> happens on a per-elapsed-time basis, the dt passed to <see cref="SceneComponent.Update"/> is used
	/// instead of that passed to <see cref="SceneComponent.FixedUpdate"/>.
	/// </summary>
	public partial class SceneParticleEmitter : SceneComponent
	{
		public ParticleEmitterDef Def { get { return _pe.Def; } set { _pe.Def = value; } }
		public IParticleEmitterTarget EmitsTo { get { return _pe.EmitsTo; } set { _pe.EmitsTo = value; } }
		public float EmissionScale { get { return _pe.EmissionScale; } set { _pe.EmissionScale = value; } }

		public new int UpdateBucket { get { return base.UpdateBucket; } set { base.UpdateBucket = value; } }
		
		public SceneParticleEmitter(ParticleEmitterDef def, IParticleEmitterTarget emitsTo)
		{
			if(def == null) throw new ArgumentNullException("def");
			
			_pe = new ParticleEmitter(def, emitsTo);
		}
		
		public void EmitOneShot(Time dt, bool useEmissionScale = true)
		{
			using(DataStack.PushStackFrame<SceneNode>(Node)) { _pe.EmitOneShot(dt, useEmissionScale); }
		}
		
		public void EmitOneShot(int count, Time dt, bool useEmissionScale = true)
		{
			using(DataStack.PushStackFrame<SceneNode>(Node)) { _pe.EmitOneShot(count, dt, useEmissionScale); }
		}
		
		protected override void Update(SceneRoot root)
		{
			using(DataStack.PushStackFrame<SceneNode>(Node))
			{
				_pe.Update(EmitInRealTime ? App.Clock.DeltaTime : root.Clock.DeltaTime);
			}
		}
	}
}
