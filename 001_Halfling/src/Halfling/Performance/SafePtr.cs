using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Halfling.Performance {
	/// <summary>
	/// Defines a safer pointer type.
	/// </summary>
	public unsafe partial struct SafePtr<T> where T : struct {

		/// <summary>
		/// A null (invalid) pointer.
		/// </summary>
		public static readonly SafePtr<T> Null = default;

		private static readonly int T_SIZE;

		/// <summary>
		/// Gets whether this is a null pointer.
		/// </summary>
		public bool IsNull {
			get { return _ptr == null; }
		}

		/// <summary>
		/// Creates a new safe pointer that references the specified unmanaged allocation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SafePtr(IntPtr ptr, int length, int baseOffset = 0, IAllocTracker allocTracker = null) {
			if (length <= 0) throw new ArgumentOutOfRangeException("length");
			this._ptr = (byte*)ptr.ToPointer();
			this._baseOffset = baseOffset;
			this._length = length;
			this._allocTracker = allocTracker;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(SafePtr<T> other) {
			return _ptr == other._ptr && _baseOffset == other._baseOffset && _length == other._length && _allocTracker == other._allocTracker;
		}

		public override bool Equals(object obj) {
			return obj is SafePtr<T> other && Equals(other);
		}

		public override int GetHashCode() {
			unchecked {
				var hashCode = ((IntPtr)_ptr).GetHashCode();
				hashCode = (hashCode * 397) ^ _baseOffset;
				hashCode = (hashCode * 397) ^ _length;
				hashCode = (hashCode * 397) ^ (_allocTracker?.GetHashCode() ?? 0);
				return hashCode;
			}
		}

		/// <summary>
		/// Returns this pointer as though it points to data of
		/// type <see cref="T2"/>. If this pointer is currently
		/// offset then the returned pointer will also be offset.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SafePtr<T2> As<T2>() where T2 : struct {
			return new SafePtr<T2>(_ptr, _length, _baseOffset, _allocTracker);
		}

		/// <summary>
		/// Retrieves the internal starting pointer.
		/// ATTENTION: This is unchecked and doesn't take a <see cref="mode"/>
		/// into account!
		/// </summary>
		public IntPtr GetUncheckedBaseIntPtr() {
			return (IntPtr)_ptr;
		}

		/// <summary>
		/// Retrieves the internal starting pointer and length.
		/// ATTENTION: This is unchecked and doesn't take a <see cref="mode"/>
		/// into account!
		/// </summary>
		public IntPtr GetUncheckedBaseIntPtr(out int length) {
			length = _length;
			return (IntPtr)_ptr;
		}

		/// <summary>
		/// If <see cref="IsNull"/> is true, this method throws a <see cref="InvalidOperationException"/>.
		/// Otherwise, returns a reference to the value referenced by this pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ref T Deref() {
			return ref this[0];
		}

		/// <summary>
		/// Allocates an unmanaged piece of memory with an amount of bytes
		/// equal to the given count multiplied by the size of type <see cref="T"/>.
		/// </summary>
		public static SafePtr<T> Alloc(int count, int alignment = 1) {
			int nBytes = count * T_SIZE;
			MemoryTools.AllocAligned(nBytes, alignment, out IntPtr alignedPtr, out IntPtr deallocPtr);
			AllocInfo allocTracker = new AllocInfo(deallocPtr);
			SafePtr<T> ptr = new SafePtr<T>(alignedPtr, nBytes, 0, allocTracker);
			return ptr;
		}

		/// <summary>
		/// Frees a previously allocated pointer. Should not have been offset.
		/// </summary>
		public static void Dealloc(SafePtr<T> sp) {
			if (!(sp._allocTracker is AllocInfo allocTracker))
				throw new InvalidOperationException("The specified SafePtr was not allocated using SafePtr.Alloc().");
			allocTracker.Deallocate();
		}

		/// <summary>
		/// Pins the specified array and returns a pointer to its head.
		/// Be sure to unpin when done.
		/// </summary>
		public static SafePtr<T> Pin(T[] array) {
			if (array == null) throw new ArgumentNullException("array");
			GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
			PinInfo pinTracker = new PinInfo(handle);
			return new SafePtr<T>(handle.AddrOfPinnedObject(), array.Length * T_SIZE, 0, pinTracker);
		}

		public static void Unpin(SafePtr<T> sp) {
			if (!(sp._allocTracker is PinInfo pinTracker))
				throw new InvalidOperationException("The specified SafePtr was not allocated using SafePtr.Pin().");
			pinTracker.Unpin();
		}

		/// <summary>
		/// Tests if both pointers have the same base location.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(SafePtr<T> sp1, SafePtr<T> sp2) {
			return sp1.Equals(sp2);
		}

		/// <summary>
		/// Tests if both pointers have different base locations.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(SafePtr<T> sp1, SafePtr<T> sp2) {
			return !sp1.Equals(sp2);
		}

		/// <summary>
		/// Returns an unsafe void pointer as if it were a void pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator void* (SafePtr<T> sp) {
			return sp.AsVoidPtr();
		}

		/// <summary>
		/// Returns a safe pointer as an IntPtr.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator IntPtr(SafePtr<T> sp) {
			return sp.AsIntPtr();
		}

		private partial class AllocInfo : IAllocTracker {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public AllocInfo(IntPtr deallocPtr) {
				this._deallocPtr = deallocPtr;
			}
			bool IAllocTracker.IsAllocated(IntPtr ptr, int length) {
				return _deallocPtr != IntPtr.Zero;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Deallocate() {
				MemoryTools.DeallocAligned(_deallocPtr);
				_deallocPtr = IntPtr.Zero;
			}
		}

		private partial class PinInfo : IAllocTracker {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public PinInfo(GCHandle handle) {
				this._handle = handle;
			}
			bool IAllocTracker.IsAllocated(IntPtr ptr, int length) {
				return _handle.HasValue;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unpin() {
				_handle?.Free();
				_handle = null;
			}
		}

		static SafePtr() {
			T_SIZE = System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
		}
	}
}
