/*
 * Owns a particle state buffer, runs initializers on new particles and updaters on live ones, and
 * keeps renderer geometry and a bounding rectangle that are rebuilt lazily. EmitOneShot appends a
 * block, runs the caller's pre-initializers, the definition's initializers and the caller's
 * post-initializers over it, then the updaters marked UpdateAfterInit. Update runs every updater
 * over all particles and then emits the count built up by the emission rate. Changes go through
 * InvalidateCachedState, which RefreshGeometry, Draw and GetBoundingRect later act on. Work is
 * split with Parallel.ForEach when both the definition and the component allow multithreading.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Drawing;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Halfling.Particles {
	public partial class ParticleSystem : IDisposable {
		/// <summary>
		/// Raised only when the rectangle goes from valid to stale, so subscribers hear once until
		/// GetBoundingRect recomputes it.
		/// </summary>
		public event EventHandler<EventArgs>? BoundingRectInvalidated;

		public ParticleSystemDef Def {
			get => p_def;
			set => p_def = value ?? throw new ArgumentNullException(nameof(value));
		}

		public int ParticleCount => _state.ParticleCount;

		public void Dispose() {
			_state.Dispose();
			(_geometry as IDisposable)?.Dispose();
		}

		public void EmitOneShot(
			Time dt,
			List<IParticleDataUpdater>? preInitializers = null,
			List<IParticleDataUpdater>? postInitializers = null,
			bool useEmissionScale = true
		) {
			EmitOneShot(Def.EmitPerOneShot, dt, preInitializers, postInitializers, useEmissionScale);
		}

		public void EmitOneShot(
			int count,
			Time dt,
			List<IParticleDataUpdater>? preInitializers = null,
			List<IParticleDataUpdater>? postInitializers = null,
			bool useEmissionScale = true
		) {
			if(useEmissionScale)
				count = (int)(count * EmissionScale);
			if(count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			if(count == 0)
				return;
			// New particles are appended, so the old count is the first index of the new block and
			// initializers touch only that block.
			int startIndex = _state.ParticleCount;
			_state.AllocParticles(count);
			// OnParticlesDeleted passes state.DeleteMode to the renderer, so it is set before any
			// component can delete.
			_state.DeleteMode = Def.DeleteMode;
			if(preInitializers is not null) {
				for(int index = 0; index < preInitializers.Count; ++index) {
					var init = preInitializers[index];
					if( init is null ) {
						continue;
					}
					if(Def.EnableMultithreading && init.AllowMultithreading) {
						// Partitioner.Create splits the block into half-open ranges; each range
						// covers Item1 up to but not including Item2.
						Parallel.ForEach(Partitioner.Create(startIndex, startIndex + count), range =>{
							init.UpdateParticles(_state, dt, range.Item1, range.Item2 - range.Item1);
						});
					} else {
						init.UpdateParticles(_state, dt, startIndex, count);
					}
				}
			}
			// Order matters: a later initializer sees and can overwrite what an earlier one set.
			for(int index = 0; index < Def.Initializers.Count; ++index) {
				var init = Def.Initializers[index];
				if( init is null )
					continue;
				if(Def.EnableMultithreading && init.AllowMultithreading) {
					Parallel.ForEach(Partitioner.Create(startIndex, startIndex + count), range =>{
						init.UpdateParticles(_state, dt, range.Item1, range.Item2 - range.Item1);
					});
				} else {
					init.UpdateParticles(_state, dt, startIndex, count);
				}
			}
			if(postInitializers is not null) {
				for(int index = 0; index < postInitializers.Count; ++index) {
					var init = postInitializers[index];
					if(init is null)
						continue;
					if(Def.EnableMultithreading && init.AllowMultithreading) {
						Parallel.ForEach(Partitioner.Create(startIndex, startIndex + count), range =>{
							init.UpdateParticles(_state, dt, range.Item1, range.Item2 - range.Item1);
						});
					} else {
						init.UpdateParticles(_state, dt, startIndex, count);
					}
				}
			}
			// initializing true restricts this pass to updaters marked UpdateAfterInit.
			UpdateRange(startIndex, count, dt, initializing: true);
			InvalidateCachedState();
		}

		public void Update(Time dt, bool deallocUnusedData = false) {
			// Live particles are updated before the new ones are emitted, so freshly emitted
			// particles are not updated twice this frame.
			UpdateRange(0, _state.ParticleCount, dt, initializing: false);
			if(EnableEmission) {
				_accumulatedParticles += dt * Def.EmitPerSecond * EmissionScale;
				int n = (int)Mathx.Ceiling(_accumulatedParticles);
				if(n > 0) {
					_accumulatedParticles -= n;
					// While set, InvalidateCachedState does nothing, so the nested emission and
					// its allocation callback do not mark caches dirty.
					_suppressCachedStateInvalidation = true;
					EmitOneShot(n, dt, null, null, false);
					_suppressCachedStateInvalidation = false;
				}
			}
			if(deallocUnusedData)
				_state.DeallocUnused();
		}

		public void RefreshGeometry() {
			// A swapped renderer is detected by reference; the old geometry is disposed and new
			// geometry sized to the current count is built.
			if(!ReferenceEquals(Def.Renderer, _renderer)) {
				_renderer = Def.Renderer;
				(_geometry as IDisposable)?.Dispose();
				_geometry = _renderer?.CreateGeometry(_gfx, _state.ParticleCount);
				_needUpdateGeometry = true;
			}
			if(_needUpdateGeometry) {
				if(_renderer is not null) {
					// Runs once on the calling thread before the per-range updates.
					_renderer.PreUpdateGeometry(_gfx, _state, _geometry!);
					if(Def.EnableMultithreading && _renderer.AllowMultithreading) {
						Parallel.ForEach(
							Partitioner.Create(0, _state.ParticleCount),
							range => _renderer.UpdateGeometry(
								_gfx,
								_state,
								_geometry!,
								range.Item1,
								range.Item2 - range.Item1
							)
						);
					} else {
						_renderer.UpdateGeometry(_gfx, _state, _geometry!, 0, _state.ParticleCount);
					}
				}
				_needUpdateGeometry = false;
			}
		}

		public void Draw() {
			// Refreshing first keeps the drawn geometry in step with the particle state.
			RefreshGeometry();
			_gfx.SetToMaterial(Def.Material);
			_renderer?.DrawGeometry(_gfx, _state, _geometry!, _state.ParticleCount);
		}

		public Rect? GetBoundingRect() {
			if(!_needUpdateBoundingRect)
				return _cachedBoundingRect;
			// With no particles the cached rectangle becomes null.
			if(_state.ParticleCount == 0) {
				_cachedBoundingRect = null;
			} else if(Def.Renderer is not null) {
				if(Def.EnableMultithreading && Def.Renderer.AllowMultithreading) {
					// Per-range rectangles are merged under the lock; the first range to finish
					// seeds the result and the rest are combined with Rect.BoundRects.
					_boundingRectLock ??= new();
					_cachedBoundingRect = null;
					Parallel.ForEach(
						Partitioner.Create(0, _state.ParticleCount),
						range => {
							var boundingRect = Def.Renderer.CalculateBoundingRect(_state, range.Item1, range.Item2 - range.Item1);
							lock(_boundingRectLock) {
								if(!_cachedBoundingRect.HasValue)
									_cachedBoundingRect = boundingRect;
								else
									_cachedBoundingRect = Rect.BoundRects(_cachedBoundingRect.Value, boundingRect);
							}
						}
					);
				} else {
					_cachedBoundingRect = Def.Renderer.CalculateBoundingRect(_state, 0, _state.ParticleCount);
				}
			}
			_needUpdateBoundingRect = false;
			return _cachedBoundingRect;
		}

		public void Clear() {
			if(_state.ParticleCount > 0) {
				_state.DeleteParticles(0, _state.ParticleCount);
				// Caches are invalidated only when something was actually deleted.
				InvalidateCachedState();
			}
		}

		void UpdateRange(int startIndex, int count, Time dt, bool initializing) {
			if(startIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(startIndex));
			// The range must lie inside the live particles.
			if(count < 0 || startIndex + count > _state.ParticleCount)
				throw new ArgumentOutOfRangeException(nameof(count));
			if(count == 0)
				return;

			_state.DeleteMode = Def.DeleteMode;
			for(int index = 0; index < Def.Updaters.Count; ++index) {
				var up = Def.Updaters[index];
				if(up is null || initializing && !up.UpdateAfterInit)
					continue;
				// An updater may delete particles; the drop in count trims the range so the next
				// updater does not run past the end. Example: 100 particles from 0, five deleted,
				// so the next updater sees 95.
				int initPartCount = _state.ParticleCount;
				if(Def.EnableMultithreading && Def.Updaters[index].AllowMultithreading) {
					Parallel.ForEach(Partitioner.Create(startIndex, startIndex + count),
						range => up.UpdateParticles(_state, dt, range.Item1, range.Item2 - range.Item1)
					);
				} else {
					up.UpdateParticles(_state, dt, startIndex, count);
				}
				count -= initPartCount - _state.ParticleCount;
			}
			InvalidateCachedState();
		}

		void InvalidateCachedState() {
			if(_suppressCachedStateInvalidation)
				return;
			_needUpdateGeometry = true;
			if(!_needUpdateBoundingRect) {
				_needUpdateBoundingRect = true;
				BoundingRectInvalidated?.Invoke(this, EventArgs.Empty);
			}
		}

		void OnParticlesAllocated(ParticleSystemState state, int count) {
			Debug.Assert(_state == state);
			// Geometry is resized only while it belongs to the current renderer; after a swap
			// RefreshGeometry rebuilds it at the right size.
			if(ReferenceEquals(_renderer, Def.Renderer))
				_renderer?.AllocateGeometry(_geometry!, count);
			InvalidateCachedState();
		}

		void OnParticlesDeleted(ParticleSystemState state, int startindex, int count) {
			Debug.Assert(_state == state);
			if(ReferenceEquals(_renderer, Def.Renderer))
				_renderer?.DeleteGeometry(_geometry!, startindex, count, state.DeleteMode);
			InvalidateCachedState();
		}
	}

	[ReflectiveSerialization(Explicit = true)]
	[TrackMultipleReferences]
	public class ParticleSystemDef {
		[Serialize(Optional = true, ReadContentOnly = true)]
		public List<IParticleDataUpdater> Initializers { get; } = new();

		[Serialize(Optional = true, ReadContentOnly = true)]
		public List<IParticleDataUpdater> Updaters { get; } = new();

		[Serialize(Optional = true)]
		public float EmitPerSecond { get; set; }

		[Serialize(Optional = true)]
		public int EmitPerOneShot { get; set; }

		[Serialize(Optional = true)]
		public IParticleRenderer? Renderer { get; set; }

		[Serialize(Optional = true)]
		public IMaterial? Material { get; set; }

		/// <summary>
		/// Copied to the state before each emission and update pass.
		/// </summary>
		[Serialize(Optional = true)]
		public ParticleDeleteMode DeleteMode { get; set; }

		[Serialize(Optional = true)]
		public bool EnableMultithreading { get; set; }

		[Serialize(Optional = true)]
		public int InitCapacity { get; set; }

	}
}
