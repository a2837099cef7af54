/*
 * Emits particles into a target system using an emitter definition's rate, burst size and
 * initializer lists. ParticleEmitter adds a fractional particle count each frame and sends whole
 * particles to the target with the definition's pre- and post-initializers. ParticleEmitterDef
 * holds the serialized settings and can also emit into any target with an explicit scale.
 */
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Collections.Generic;

namespace Halfling.Particles {
	public partial class ParticleEmitter {
		public ParticleEmitterDef Def {
			get => p_def;
			// Rejecting null lets Update and EmitOneShot dereference Def without checks.
			set => p_def = value ?? throw new ArgumentNullException(nameof(value));
		}

		public void Update(Time dt) {
			if(EmitsTo is null)
				return;
			
			// Example: 10 per second, scale 1, dt 0.25 gives 2.5, so ceiling emits 3 and leaves
			// -0.5; the next frame reaches 2.0 and emits 2.
			_accumulatedParticles += dt * Def.EmitPerSecond * EmissionScale;
			int n = (int)Mathx.Ceiling(_accumulatedParticles);
			if(n > 0) {
				_accumulatedParticles -= n;
				// Scale is already in the accumulated count, so it is not applied again.
				EmitOneShot(n, dt, useEmissionScale: false);
			}
		}

		public void EmitOneShot(Time dt, bool useEmissionScale = true) {
			EmitOneShot(Def.EmitPerOneShot, dt, useEmissionScale);
		}

		public void EmitOneShot(int count, Time dt, bool useEmissionScale = true) {
			if( EmitsTo is null ) throw new InvalidOperationException("No EmitsTo particle system set.");
			if(useEmissionScale)
				count = (int)Mathx.Ceiling( count * EmissionScale );
			// The trailing false matches ParticleSystem's useEmissionScale, so the target does not
			// scale the count a second time.
			EmitsTo.EmitOneShot(count, dt, Def.PreInitializers, Def.PostInitializers, false);
		}
	}

	[ReflectiveSerialization(Explicit = true)]
	[TrackMultipleReferences]
	public class ParticleEmitterDef {
		/// <summary>
		/// The list has no setter, so deserialization can only fill the instance created in the
		/// constructor.
		/// </summary>
		[Serialize(Optional = true, ReadContentOnly = true)]
		public List<IParticleDataUpdater> PreInitializers { get; }

		[Serialize(Optional = true)]
		public float EmitPerSecond { get; set; }

		[Serialize(Optional = true)]
		public int EmitPerOneShot { get; set; }

		[Serialize(Optional = true, ReadContentOnly = true)]
		public List<IParticleDataUpdater> PostInitializers { get; }

		public ParticleEmitterDef() {
			PreInitializers = new();
			PostInitializers = new();
		}
		
		public void EmitOneShot(IParticleEmitterTarget emitTo, Time dt, float emissionScale = 1f) {
			if( emitTo is null )
				throw new ArgumentNullException(nameof(emitTo));

			int numToEmit = (int)Mathx.Ceiling( EmitPerOneShot * emissionScale );
			emitTo.EmitOneShot(numToEmit, dt, PreInitializers, PostInitializers, false);
		}

		public void EmitOneShot(IParticleEmitterTarget emitTo, int count, Time dt, float emissionScale = 1f) {
			if( emitTo is null )
				throw new ArgumentNullException(nameof(emitTo));
			count = (int)Mathx.Ceiling( count * emissionScale );
			emitTo.EmitOneShot(count, dt, PreInitializers, PostInitializers, false);
		}
	}
}
