/*
 * Caches one PrimitiveInfo per element type, built once from typeof(T).
 */
namespace Halfling.Graphics.D3D11;

internal static class PrimitiveInfos<T> where T : struct
{
	public static readonly PrimitiveInfo Info = new PrimitiveInfo(typeof(T));
}
