using System;
using System.Runtime.CompilerServices;

namespace Halfling.Performance {
	/// <summary>
	/// Defines an unsafe, unsigned pointer type.
	/// </summary>
	public unsafe partial struct Ptr<T> : IEquatable<IntPtr> where T : struct {

		/// <summary>
		/// A null pointer with the value 0.
		/// </summary>
		public static readonly Ptr<T> Null = default;

		private static readonly int T_SIZE;

		/// <summary>
		/// Returns true if this is a null pointer.
		/// Do not use this to test if the referenced
		/// memory is allocated.
		/// </summary>
		public bool IsNull {
			get { return _ptr == null; }
		}

		/// <summary>
		/// Creates a pointer with the specified address.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Ptr(void* ptr) {
			_ptr = (byte*)ptr;
		}

		/// <summary>
		/// Creates a pointer with the specified address.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Ptr(IntPtr ptr) {
			_ptr = (byte*)ptr.ToPointer();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Ptr<T> other) {
			return _ptr == other._ptr;
		}

		public bool Equals(IntPtr other) {
			return (IntPtr)_ptr == other;
		}

		public override bool Equals(object obj) {
			switch (obj) {
				case Ptr<T> other: return Equals(other);
				case IntPtr other: return Equals(other);
				default: return false;
			}
		}

		public override int GetHashCode() {
			return ((IntPtr)_ptr).GetHashCode();
		}

		/// <summary>
		/// Returns this pointer as though it referenced
		/// type <see cref="T2"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Ptr<T2> As<T2>() where T2 : struct {
			return new Ptr<T2>(_ptr);
		}

		/// <summary>
		/// Retrieves this pointer as a managed <see cref="void"/> pointer.
		/// This is a low-level method that should rarely be used.
		/// Dereferencing a <see cref="Ptr{T}"/> is usually preferred.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void* AsVoidPtr() {
			return _ptr;
		}

		/// <summary>
		/// Retrieves this pointer as an <see cref="IntPtr"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IntPtr AsIntPtr() {
			return (IntPtr)_ptr;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Ptr<T> sp1, Ptr<T> sp2) {
			return sp1.Equals(sp2);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Ptr<T> sp1, Ptr<T> sp2) {
			return !sp1.Equals(sp2);
		}

		/// <summary>
		/// Allows a <see cref="Ptr{T}"/> to be cast to a void pointer implicitly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator void*(Ptr<T> ptr) {
			return ptr.AsVoidPtr();
		}

		/// <summary>
		/// Allows a void pointer to be cast to a <see cref="Ptr{T}"/> explicitly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator Ptr<T>(void* ptr) {
			return new Ptr<T>(ptr);
		}

		/// <summary>
		/// Allows a <see cref="Ptr{T}"/> to be cast to an <see cref="IntPtr"/> explicitly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator IntPtr(Ptr<T> ptr) {
			return ptr.AsIntPtr();
		}

		/// <summary>
		/// Allows an <see cref="IntPtr"/> to be cast to a <see cref="Ptr{T}"/> explicitly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator Ptr<T>(IntPtr ptr) {
			return new Ptr<T>(ptr);
		}

		static Ptr() {
			T_SIZE = System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
		}

	}
}
