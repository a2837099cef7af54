/*
 * Keeps per-particle attributes in unmanaged, aligned buffers, with one ParticleData for each pair
 * of data type and ID. All buffers share one capacity and one particle count, so index i means the
 * same particle in every buffer. GetParticleData creates a buffer on its first request and returns
 * its pointer. AllocParticles grows all buffers together and zeroes the new slots, and
 * DeleteParticles compacts each buffer in the same way. DeallocUnused frees the buffers that were
 * not requested since its previous call.
 */
using Halfling.Performance;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Halfling.Particles {
	public partial class ParticleSystemState : IDisposable {
		public event ParticlesAllocatedCallback? ParticlesAllocated;
		public event ParticlesDeletedCallback? ParticlesDeleted;

		public void Dispose() {
			for(int i = 0; i < _allDatas.Count; ++i)
				_allDatas[i].Dispose();
		}

		public int AllocParticles(int count) {
			Debug.Assert(count > 0);
			// The first new particle's index is the old count, and the caller gets it back.
			int result = ParticleCount;
			ParticleCount += count;
			if(ParticleCount > _capacity) {
				// Growth doubles the needed count. For example, going from 90 to 110 particles
				// with capacity 100 gives capacity 220, and only the first 90 old elements are
				// copied.
				_capacity = ParticleCount * 2;
				for(int i = 0; i < _allDatas.Count; ++i)
					_allDatas[i].ChangeCapacity(_capacity, result);
			}
			// Zeroing the new range in every buffer means freshly allocated particles never see
			// stale data.
			for(int i = 0; i < _allDatas.Count; ++i)
				_allDatas[i].InitData(result, count);
			ParticlesAllocated?.Invoke(this, count);
			return result;
		}

		public void DeleteParticles(int startIndex, int count) {
			Debug.Assert(startIndex >= 0);
			Debug.Assert(count > 0);
			Debug.Assert(startIndex + count <= ParticleCount);
			// Fast fills the hole with up to count elements from the tail, which changes particle
			// order. KeepOrder shifts everything after the range down.
			switch(DeleteMode) {
				case ParticleDeleteMode.Fast: {
					for(int i = 0; i < _allDatas.Count; ++i)
						_allDatas[i].FastDeleteRange(startIndex, count, ParticleCount);
					break;
				}
				case ParticleDeleteMode.KeepOrder: {
					for(int i = 0; i < _allDatas.Count; ++i)
						_allDatas[i].DeleteRange(startIndex, count, ParticleCount);
					break;
				}
				default: {
					throw new ArgumentOutOfRangeException();
				}
			}
			// The count drops only after the buffers have moved, because the helpers need the old
			// total.
			ParticleCount -= count;
			ParticlesDeleted?.Invoke(this, startIndex, count);
		}

		public unsafe void* GetParticleData(ParticleDataID id, ParticleDataType type) {
			// Angle shares storage with Float, and Color shares storage with Vector4D. So
			// requesting the same ID as Angle or as Float returns the same buffer.
			switch(type) {
				case ParticleDataType.Angle:
					type = ParticleDataType.Float;
					break;
				case ParticleDataType.Color:
					type = ParticleDataType.Vector4D;
					break;
			}
			lock(_d) {
				var types = _d[(int)type];
				uint index = id;
				if(types is null) {
					// The lookup array is sized from the ID. ID 3 gives length 8, and ID 10 gives
					// 20.
					uint len = Mathx.Max(index * 2, 8);
					types = new ParticleData[len];
					_d[(int)type] = types;
				} else if(index >= types.Length) {
					uint len = index * 2;
					var newSet = new ParticleData[len];
					Array.Copy(types, newSet, types.Length);
					types = newSet;
					_d[(int)type] = types;
				}
				var pd = types[index];
				if(pd is null) {
					pd = new ParticleData(type, id, _capacity);
					types[index] = pd;
					_allDatas.Add(pd);
				}
				Debug.Assert(pd.Type == type);
				// Stamping the current flag marks the buffer as used in this cycle, so
				// DeallocUnused keeps it.
				pd.UsedFlag = _usedFlag;
				return (void*)pd.Pointer;
			}
		}

		public void DeallocUnused() {
			_allDatas.RemoveAll(pd => {
				// Any buffer whose flag differs from the current one was not requested via
				// GetParticleData since the last flip, so it is freed and its slot cleared.
				if(pd.UsedFlag != _usedFlag) {
					_d[(int)pd.Type][(uint)pd.ID]!.Dispose();
					_d[(int)pd.Type][(uint)pd.ID] = null;
					return true;
				} else {
					_d[(int)pd.Type][(uint)pd.ID]!.UsedFlag = _usedFlag;
					return false;
				}
			});
			// Flipping makes every survivor stale until it is requested again before the next
			// call.
			_usedFlag = !_usedFlag;
		}

		static ParticleSystemState() {
			TYPE_COUNT = Enum.GetValues(typeof(ParticleDataType)).Length;
		}

		private partial class ParticleData : IDisposable {
			public unsafe ParticleData(ParticleDataType type, ParticleDataID id, int capacity) {
				if(!Enum.IsDefined(typeof(ParticleDataType), type))
					throw new InvalidEnumArgumentException(nameof(type), (int)type, typeof(ParticleDataType));
				if(capacity <= 0)
					throw new ArgumentOutOfRangeException(nameof(capacity));
				Type = type;
				ID = id;
				// The block holds one element per capacity slot and starts zero-filled.
				int size = type.SizeInBytes() * capacity;
				MemoryTools.AllocAligned(size, ALIGNMENT, out IntPtr rptr, out _dealloc);
				Pointer = (byte*)rptr;
				Unsafe.InitBlock(Pointer, 0, (uint)size);
			}

			~ParticleData() {
				Dispose(false);
			}

			public void Dispose() {
				Dispose(true);
			}

			/// <summary>
			/// The unmanaged block is freed at most once, whether through Dispose or the finalizer.
			/// </summary>
			private unsafe void Dispose(bool disposing) {
				if(disposing)
					GC.SuppressFinalize(this);
				if(_dealloc != IntPtr.Zero) {
					MemoryTools.DeallocAligned(_dealloc);
					_dealloc = IntPtr.Zero;
					Pointer = null;
				}
			}

			public unsafe void ChangeCapacity(int newCapacity, int copyCount) {
				Debug.Assert(newCapacity > 0);
				Debug.Assert(copyCount >= 0);
				Debug.Assert(copyCount <= newCapacity);
				int typeSize = Type.SizeInBytes();
				int newsize = typeSize * newCapacity;
				// The extra 64 bytes leave room for the shift below.
				MemoryTools.AllocAligned(newsize + 64, ALIGNMENT, out var rptr, out var dealloc);
				byte* newPtr = (byte*)rptr;
				int off = Mathx.Abs(unchecked((int)newPtr - (int)Pointer));
				// If the distance between the new and old addresses is 0–63 bytes past a multiple
				// of 4096, the data start moves 64 bytes. For example, a distance of 8200 gives 8
				// and shifts, while 8300 gives 108 and does not.
				if(off % 4096 < 64)
					newPtr += 64;
				// Only the live elements are copied, and slots past them are left for InitData.
				int size = typeSize * copyCount;
				Unsafe.CopyBlock(newPtr, Pointer, (uint)size);
				MemoryTools.DeallocAligned(_dealloc);
				_dealloc = dealloc;
				Pointer = newPtr;
			}

			public unsafe void InitData(int startIndex, int count) {
				int typeSize = Type.SizeInBytes();
				int size = count * typeSize;
				byte* ptr = Pointer + startIndex * typeSize;
				Unsafe.InitBlock(ptr, 0, (uint)size);
			}

			public unsafe void DeleteRange(int startIndex, int numToDelete, int totalParticles) {
				Debug.Assert(startIndex >= 0);
				Debug.Assert(numToDelete > 0);
				Debug.Assert(totalParticles > 0);
				Debug.Assert(startIndex + numToDelete <= totalParticles);

				// With a total of 10, start 2 and 3 to delete, the 5 elements at 5–9 move to 2–6.
				int numToMove = totalParticles - startIndex - numToDelete;
				if(numToMove > 0) {
					int typeSize = Type.SizeInBytes();
					int size = numToMove * typeSize;
					byte* dest = Pointer + startIndex * typeSize;
					byte* src = Pointer + (startIndex + numToDelete) * typeSize;
					Unsafe.CopyBlock(dest, src, (uint)size);
				}
			}

			public unsafe void FastDeleteRange(int startIndex, int numToDelete, int totalParticles) {
				Debug.Assert(startIndex >= 0);
				Debug.Assert(numToDelete > 0);
				Debug.Assert(totalParticles > 0);
				Debug.Assert(startIndex + numToDelete <= totalParticles);

				// With the same numbers, min(5, 3) = 3 elements at 7–9 fill 2–4. A range ending at
				// the tail moves nothing.
				int numToMove = Mathx.Min(totalParticles - startIndex - numToDelete, numToDelete);
				if(numToMove > 0) {
					int typesize = Type.SizeInBytes();
					int size = numToMove * typesize;
					byte* dest = Pointer + startIndex * typesize;
					byte* src = Pointer + (totalParticles - numToMove) * typesize;
					Unsafe.CopyBlock(dest, src, (uint)size);
				}
			}
		}
	}
}
