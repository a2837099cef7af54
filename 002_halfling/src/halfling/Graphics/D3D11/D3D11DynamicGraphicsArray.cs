/*
 * Keeps struct elements in a 16-byte-aligned unmanaged CPU block and mirrors that block into a
 * dynamic Direct3D 11 vertex buffer. The indexer, GetRef and GetUnsafeTempPointer write straight
 * into the CPU block and set a dirty flag. UpdateDirtyData, also reached through UploadHint,
 * copies the whole block to the GPU and clears the flag. Resizing reallocates the CPU block and
 * recreates the GPU buffer. The instance registers a weak reference with the graphics manager and
 * removes it on dispose; the finalizer frees the unmanaged memory if Dispose is never called.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Halfling.Performance;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace Halfling.Graphics.D3D11;

internal class D3D11DynamicGraphicsArray<T> : D3D11BaseGraphicsArray<T> where T : struct
{
	private readonly D3D11GraphicsManager _gfx;

	/// <summary>
	/// Aligned address used for element access, while _dealloc is the address that must be handed
	/// back to DeallocAligned.
	/// </summary>
	private IntPtr _data;
	private IntPtr _dealloc;
	private int _size;
	private bool _dirty;
	private bool _disposed;

	/// <summary>
	/// A weak reference lets the manager track this array without keeping it alive, so the
	/// finalizer can still run.
	/// </summary>
	private readonly WeakReference<IDisposable> _wr;

	public override unsafe T this[int i]
	{
		get
		{
			// Elements are laid out with the stride from PrimitiveInfos; for example, index 3 with
			// a 12-byte stride reads at _data + 36.
			return Unsafe.AsRef<T>((void*)(_data + (i * PrimitiveInfos<T>.Info.TotalLength)));
		}
		set
		{
			Unsafe.Copy((void*)(_data + (i * PrimitiveInfos<T>.Info.TotalLength)), ref value);
			// Any write marks the array dirty, so the next UpdateDirtyData uploads it.
			_dirty = true;
		}
	}

	public override int Size => _size;

	internal D3D11DynamicGraphicsArray(D3D11GraphicsManager gfx, int size, T[] initData) : base(PerformanceMode.DynamicWithArrays)
	{
		_gfx = gfx;
		_wr = new WeakReference<IDisposable>(this);
		_gfx.AddOwnedDisposable(_wr);
		// keepData is false because no earlier block exists to copy from.
		ResizeImpl(size, initData, false);
	}

	/// <summary>
	/// Frees resources and performs other cleanup operations before it is reclaimed by garbage collection.
	/// </summary>
	~D3D11DynamicGraphicsArray()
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
				// The GPU buffer is released only on the explicit dispose path; the finalizer path
				// frees only the unmanaged block.
				_vertices?.Dispose();
			}

			if (_data != IntPtr.Zero)
			{
				MemoryTools.DeallocAligned(_dealloc);
				_data = IntPtr.Zero;
				_dealloc = IntPtr.Zero;
			}

			_gfx.RemoveOwnedDisposable(_wr);
			_disposed = true;
		}

		base.Dispose(disposing);
	}

	public override unsafe ref T GetRef(int index, bool readOnly = false)
	{
		// A writable reference escapes change tracking, so the array is marked dirty up front.
		if (!readOnly)
			_dirty = true;

		return ref Unsafe.AsRef<T>((void*)(_data + (index * PrimitiveInfos<T>.Info.TotalLength)));
	}

	public override void Resize(int size, bool keepData = true)
	{
		if (size < 0)
			throw new ArgumentOutOfRangeException(nameof(size));

		ResizeImpl(size, null, keepData);
	}

	public override void UploadHint() => UpdateDirtyData();

	/// <summary>
	/// The returned pointer is invalidated by Resize or Dispose, because both release or replace
	/// the block.
	/// </summary>
	public override IntPtr GetUnsafeTempPointer(bool readOnly)
	{
		if (!readOnly)
			_dirty = true;

		return _data;
	}

	internal override unsafe void UpdateDirtyData()
	{
		if (_dirty)
		{
			// At size zero there is no GPU buffer to map, but the flag is still cleared.
			if (_size > 0)
			{
				var totalLength = _size * PrimitiveInfos<T>.Info.TotalLength;

				// WriteDiscard drops the buffer's previous contents, so the entire CPU block is
				// copied, not just the changed elements.
				var res = _gfx._dc.MapSubresource(_vertices, 0, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None);
				Unsafe.CopyBlock((void*)res.DataPointer, (void*)_data, (uint)totalLength);
				_gfx._dc.UnmapSubresource(_vertices, 0);
			}

			_dirty = false;
		}
	}

	private unsafe void ResizeImpl(int size, T[] initData, bool keepData)
	{
		_vertices?.Dispose();
		_vertices = null;

		var oldData = _data;
		var oldDealloc = _dealloc;

		if (size > 0)
		{
			var info = PrimitiveInfos<T>.Info;
			var sizeInBytes = info.TotalLength;

			// Example with a 16-byte stride and 10 old elements: shrinking to 4 copies min(160,
			// 64) = 64 bytes, while growing to 20 copies 160 bytes and zeroes the remaining 160.
			var copySizeInBytes = keepData ? _size * sizeInBytes : 0;
			var newSizeInBytes = size * sizeInBytes;

			MemoryTools.AllocAligned(newSizeInBytes, 16, out _data, out _dealloc);

			if (copySizeInBytes > 0)
				Unsafe.CopyBlock((void*)_data, (void*)oldData, (uint)Mathx.Min(copySizeInBytes, newSizeInBytes));

			if (newSizeInBytes > copySizeInBytes)
				Unsafe.InitBlock((void*)(_data + copySizeInBytes), 0, (uint)(newSizeInBytes - copySizeInBytes));

			// initData must cover at least newSizeInBytes with the same stride, because that many
			// bytes are copied from it.
			if (initData != null)
			{
				var handle = GCHandle.Alloc(initData, GCHandleType.Pinned);
				Unsafe.CopyBlock((void*)_data, (void*)handle.AddrOfPinnedObject(), (uint)newSizeInBytes);
				handle.Free();
			}
			else
			{
				// If no initial data provided, mark as dirty to update GPU
				_dirty = true;
			}

			var desc = new BufferDescription
			{
				BindFlags = BindFlags.VertexBuffer,
				CpuAccessFlags = CpuAccessFlags.Write,
				OptionFlags = ResourceOptionFlags.None,
				SizeInBytes = newSizeInBytes,
				StructureByteStride = 0,
				Usage = ResourceUsage.Dynamic
			};
			// With initData the buffer starts filled; otherwise it starts empty and the dirty flag
			// makes a later upload fill it.
			_vertices = new Buffer(_gfx._dev, initData != null ? _data : IntPtr.Zero, desc);
		}
		else
		{
			// Ensure null data on array size 0
			_data = IntPtr.Zero;
			_dealloc = IntPtr.Zero;
		}

		// The old block is freed only after its contents have been copied.
		if (oldData != IntPtr.Zero)
			MemoryTools.DeallocAligned(oldDealloc);

		// _size is updated last because the copy length above depends on the old size.
		_size = size;
	}
}
