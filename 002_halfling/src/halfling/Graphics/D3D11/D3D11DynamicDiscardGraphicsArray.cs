/*
 * Keeps a dynamic vertex buffer mapped with WriteDiscard so the CPU writes straight into its
 * memory. The indexer, GetRef and GetUnsafeTempPointer map it on demand. UpdateDirtyData, also
 * reached through UploadHint, unmaps it so the GPU sees the writes. ResizeImpl builds and maps a
 * new buffer, fills it from initData or the old mapping, then unmaps and disposes the old one. A
 * weak reference to the array is registered with the graphics manager and removed on dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace Halfling.Graphics.D3D11;

internal class D3D11DynamicDiscardGraphicsArray<T> : D3D11BaseGraphicsArray<T> where T : struct
{
	private readonly D3D11GraphicsManager _gfx;

	/// <summary>
	/// Pointer into the currently mapped buffer, or zero when unmapped; nonzero means a map is
	/// outstanding on the device context.
	/// </summary>
	private IntPtr _data;
	private int _size;
	private bool _disposed;

	private readonly WeakReference<IDisposable> _wr;

	public override unsafe T this[int i]
	{
		get
		{
			MapData();
			// Element i starts at byte i * TotalLength, so with 12-byte elements index 3 starts at
			// byte 36; the index is not range-checked.
			return Unsafe.AsRef<T>((void*)(_data + (i * PrimitiveInfos<T>.Info.TotalLength)));
		}
		set
		{
			MapData();
			Unsafe.Copy((void*)(_data + (i * PrimitiveInfos<T>.Info.TotalLength)), ref value);
		}
	}

	public override int Size => _size;

	internal D3D11DynamicDiscardGraphicsArray(D3D11GraphicsManager gfx, int size, T[] initData) : base(PerformanceMode.DynamicDiscardWithArrays)
	{
		_gfx = gfx;
		// The manager holds only a weak reference, so registration does not keep the array alive
		// or stop its finalizer.
		_wr = new WeakReference<IDisposable>(this);
		_gfx.AddOwnedDisposable(_wr);
		ResizeImpl(size, initData, false);
	}

	/// <summary>
	/// Frees resources and performs other cleanup operations before it is reclaimed by garbage collection.
	/// </summary>
	~D3D11DynamicDiscardGraphicsArray()
	{
		Dispose(false);
	}

	/// <inheritdoc/>
	protected override void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			if (disposing)
			{
				GC.SuppressFinalize(this);

				// The buffer is unmapped before it is disposed, so no map is left outstanding on
				// it.
				if (_data != IntPtr.Zero)
				{
					_gfx._dc.UnmapSubresource(_vertices, 0);
					_data = IntPtr.Zero;
				}

				_vertices?.Dispose();
			}

			// This also runs on the finalizer path, so the manager drops its entry either way.
			_gfx.RemoveOwnedDisposable(_wr);
			_disposed = true;
		}

		base.Dispose(disposing);
	}

	public override unsafe ref T GetRef(int index, bool readOnly = false)
	{
		MapData();
		return ref Unsafe.AsRef<T>((void*)(_data + (index * PrimitiveInfos<T>.Info.TotalLength)));
	}

	public override void Resize(int size, bool keepData = true)
	{
		if (size < 0)
			throw new ArgumentOutOfRangeException(nameof(size));

		ResizeImpl(size, null, keepData);
	}

	public override void UploadHint() => UpdateDirtyData();

	public override IntPtr GetUnsafeTempPointer(bool readOnly)
	{
		MapData();
		return _data;
	}

	internal override void UpdateDirtyData()
	{
		if (_data != IntPtr.Zero)
		{
			_gfx._dc.UnmapSubresource(_vertices, 0);
			_data = IntPtr.Zero;
		}
	}

	// Buffer and _data will not be null after the function (unless size is 0)
	private unsafe void ResizeImpl(int size, T[] initData, bool keepData)
	{
		var oldVertices = _vertices;
		var oldData = _data;

		if (size > 0)
		{
			var info = PrimitiveInfos<T>.Info;
			var sizeInBytes = info.TotalLength;
			var newSizeInBytes = size * sizeInBytes;
			var desc = new BufferDescription
			{
				BindFlags = BindFlags.VertexBuffer,
				CpuAccessFlags = CpuAccessFlags.Write,
				OptionFlags = ResourceOptionFlags.None,
				SizeInBytes = newSizeInBytes,
				StructureByteStride = 0,
				Usage = ResourceUsage.Dynamic
			};
			_vertices = new Buffer(_gfx._dev, IntPtr.Zero, desc);
			// The new buffer stays mapped, so later writes land in it directly.
			_data = _gfx._dc.MapSubresource(_vertices, 0, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None).DataPointer;

			if (initData != null)
			{
				var initDataHandle = GCHandle.Alloc(initData, GCHandleType.Pinned);
				// Copies newSizeInBytes bytes, so initData must hold at least size elements.
				Unsafe.CopyBlock((void*)_data, (void*)initDataHandle.AddrOfPinnedObject(), (uint)newSizeInBytes);
				initDataHandle.Free();
			}
			else if (keepData)
			{
				// _size still holds the old count here; with 10 old elements, 4 new ones and
				// 16-byte elements, min(160, 64) = 64 bytes are copied.
				var copySizeInBytes = _size * sizeInBytes;

				if (copySizeInBytes > 0 && oldData != IntPtr.Zero)
					Unsafe.CopyBlock((void*)_data, (void*)oldData, (uint)Mathx.Min(copySizeInBytes, newSizeInBytes));
			}
		}
		else
		{
			// Ensure null data on array size 0
			_data = IntPtr.Zero;
			_vertices = null;
		}

		if (oldVertices != null)
		{
			// The old buffer is unmapped only after its bytes have been copied out.
			if (oldData != IntPtr.Zero)
				_gfx._dc.UnmapSubresource(oldVertices, 0);

			oldVertices.Dispose();
		}

		_size = size;
	}

	// Maps data manually if it's not already
	private void MapData()
	{
		// WriteDiscard hands back fresh memory, so contents from before the last unmap are not
		// carried over.
		if (_data == IntPtr.Zero)
			_data = _gfx._dc.MapSubresource(_vertices, 0, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None).DataPointer;
	}
}
