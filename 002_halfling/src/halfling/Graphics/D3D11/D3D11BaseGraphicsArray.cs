/*
 * Shared base for Direct3D 11 graphics arrays: holds the GPU buffer and declares the pending-data
 * upload step.
 */
using SharpDX.Direct3D11;

namespace Halfling.Graphics.D3D11;

internal abstract class D3D11BaseGraphicsArray<T> : GraphicsArray<T> where T : struct
{
	internal Buffer _vertices;

	protected D3D11BaseGraphicsArray(PerformanceMode perfMode) : base(perfMode)
	{
	}

	internal abstract void UpdateDirtyData();
}
