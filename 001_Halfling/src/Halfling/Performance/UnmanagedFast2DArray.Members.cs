using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Halfling.Performance
{
	public unsafe partial class UnmanagedFast2DArray<T>
		where T : unmanaged
	{
		private int _width;
		private int _height;

		/// <summary>
		/// The elements in unmanaged memory (from Marshal.AllocHGlobal), row by row; null once disposed.
		/// </summary>
		private T* _array;

		/// <summary>
		/// Gets a reference to the element at (<paramref name="x"/>, <paramref name="y"/>).
		/// </summary>
		public ref T this[int x, int y]
		{
			get
			{
				Debug.Assert(x >= 0 && x < _width);
				Debug.Assert(y >= 0 && y < _height);
				return ref _array[y * _width + x];
			}
		}

		/// <summary>
		/// Frees the unmanaged memory. Safe to call more than once.
		/// </summary>
		public void Dispose()
		{
			if (_array != null)
			{
				Marshal.FreeHGlobal((IntPtr)_array);
				_array = null;
			}
			GC.SuppressFinalize(this);
		}
	}
}
