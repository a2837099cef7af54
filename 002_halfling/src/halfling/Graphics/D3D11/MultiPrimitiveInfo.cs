using System;

namespace Halfling.Graphics.D3D11;

/// <summary>
/// Used internally to store info about which primitives are used for one shader.
/// Used to avoid duplicated primitive info instances (especially when toggling shaders and primitives often)
/// </summary>
internal class MultiPrimitiveInfo
{
	/// <summary>
	/// The amount of non-null primitive types
	/// </summary>
	public readonly int PrimitiveTypeCount;

	public readonly PrimitiveInfo Prim0;
	public readonly PrimitiveInfo Prim1;
	public readonly PrimitiveInfo Prim2;
	public readonly PrimitiveInfo Prim3;
	public readonly PrimitiveInfo Prim4;
	public readonly PrimitiveInfo Prim5;
	public readonly PrimitiveInfo Prim6;
	public readonly PrimitiveInfo Prim7;

	/// <summary>
	/// Returns the i'th non-null primitive type
	/// </summary>
	public PrimitiveInfo this[int i]
	{
		get
		{
			return i switch
			{
				0 => Prim0,
				1 => Prim1,
				2 => Prim2,
				3 => Prim3,
				4 => Prim4,
				5 => Prim5,
				6 => Prim6,
				7 => Prim7,
				_ => throw new ArgumentOutOfRangeException(nameof(i)),
			};
		}
	}

	private MultiPrimitiveInfo(int primTypeCount, PrimitiveInfo prim0, PrimitiveInfo prim1 = null, PrimitiveInfo prim2 = null, PrimitiveInfo prim3 = null, PrimitiveInfo prim4 = null, PrimitiveInfo prim5 = null, PrimitiveInfo prim6 = null, PrimitiveInfo prim7 = null)
	{
		PrimitiveTypeCount = primTypeCount;
		Prim0 = prim0;
		Prim1 = prim1;
		Prim2 = prim2;
		Prim3 = prim3;
		Prim4 = prim4;
		Prim5 = prim5;
		Prim6 = prim6;
		Prim7 = prim7;
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 1 input primitive type
	/// </summary>
	/// <typeparam name="T1">Primitive type</typeparam>
	public static class Instances<T1> where T1 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 1, PrimitiveInfos<T1>.Info );
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 2 input primitive types
	/// </summary>
	/// <typeparam name="T1">1st Primitive type</typeparam>
	/// <typeparam name="T2">2nd Primitive type</typeparam>
	public static class Instances<T1, T2> where T1 : struct where T2 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 2, PrimitiveInfos<T1>.Info, PrimitiveInfos<T2>.Info );
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 3 input primitive types
	/// </summary>
	/// <typeparam name="T1">1st Primitive type</typeparam>
	/// <typeparam name="T2">2nd Primitive type</typeparam>
	/// <typeparam name="T3">3rd Primitive type</typeparam>
	public static class Instances<T1, T2, T3> where T1 : struct where T2 : struct where T3 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 3, PrimitiveInfos<T1>.Info, PrimitiveInfos<T2>.Info, PrimitiveInfos<T3>.Info );
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 4 input primitive types
	/// </summary>
	/// <typeparam name="T1">1st Primitive type</typeparam>
	/// <typeparam name="T2">2nd Primitive type</typeparam>
	/// <typeparam name="T3">3rd Primitive type</typeparam>
	/// <typeparam name="T4">4th Primitive type</typeparam>
	public static class Instances<T1, T2, T3, T4> where T1 : struct where T2 : struct where T3 : struct where T4 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 4, PrimitiveInfos<T1>.Info, PrimitiveInfos<T2>.Info, PrimitiveInfos<T3>.Info, PrimitiveInfos<T4>.Info );
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 5 input primitive types
	/// </summary>
	/// <typeparam name="T1">1st Primitive type</typeparam>
	/// <typeparam name="T2">2nd Primitive type</typeparam>
	/// <typeparam name="T3">3rd Primitive type</typeparam>
	/// <typeparam name="T4">4th Primitive type</typeparam>
	/// <typeparam name="T5">5th Primitive type</typeparam>
	public static class Instances<T1, T2, T3, T4, T5> where T1 : struct where T2 : struct where T3 : struct where T4 : struct where T5 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 5, PrimitiveInfos<T1>.Info, PrimitiveInfos<T2>.Info, PrimitiveInfos<T3>.Info, PrimitiveInfos<T4>.Info, PrimitiveInfos<T5>.Info );
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 6 input primitive types
	/// </summary>
	/// <typeparam name="T1">1st Primitive type</typeparam>
	/// <typeparam name="T2">2nd Primitive type</typeparam>
	/// <typeparam name="T3">3rd Primitive type</typeparam>
	/// <typeparam name="T4">4th Primitive type</typeparam>
	/// <typeparam name="T5">5th Primitive type</typeparam>
	/// <typeparam name="T6">6th Primitive type</typeparam>
	public static class Instances<T1, T2, T3, T4, T5, T6> where T1 : struct where T2 : struct where T3 : struct where T4 : struct where T5 : struct where T6 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 6, PrimitiveInfos<T1>.Info, PrimitiveInfos<T2>.Info, PrimitiveInfos<T3>.Info, PrimitiveInfos<T4>.Info, PrimitiveInfos<T5>.Info, PrimitiveInfos<T6>.Info );
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 7 input primitive types
	/// </summary>
	/// <typeparam name="T1">1st Primitive type</typeparam>
	/// <typeparam name="T2">2nd Primitive type</typeparam>
	/// <typeparam name="T3">3rd Primitive type</typeparam>
	/// <typeparam name="T4">4th Primitive type</typeparam>
	/// <typeparam name="T5">5th Primitive type</typeparam>
	/// <typeparam name="T6">6th Primitive type</typeparam>
	/// <typeparam name="T7">7th Primitive type</typeparam>
	public static class Instances<T1, T2, T3, T4, T5, T6, T7> where T1 : struct where T2 : struct where T3 : struct where T4 : struct where T5 : struct where T6 : struct where T7 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 7, PrimitiveInfos<T1>.Info, PrimitiveInfos<T2>.Info, PrimitiveInfos<T3>.Info, PrimitiveInfos<T4>.Info, PrimitiveInfos<T5>.Info, PrimitiveInfos<T6>.Info, PrimitiveInfos<T7>.Info );
	}

	/// <summary>
	/// Get the MultiPrimitiveInfo instance associated with 8 input primitive types
	/// </summary>
	/// <typeparam name="T1">1st Primitive type</typeparam>
	/// <typeparam name="T2">2nd Primitive type</typeparam>
	/// <typeparam name="T3">3rd Primitive type</typeparam>
	/// <typeparam name="T4">4th Primitive type</typeparam>
	/// <typeparam name="T5">5th Primitive type</typeparam>
	/// <typeparam name="T6">6th Primitive type</typeparam>
	/// <typeparam name="T7">7th Primitive type</typeparam>
	/// <typeparam name="T8">8th Primitive type</typeparam>
	public static class Instances<T1, T2, T3, T4, T5, T6, T7, T8> where T1 : struct where T2 : struct where T3 : struct where T4 : struct where T5 : struct where T6 : struct where T7 : struct where T8 : struct
	{
		/// <summary>
		/// Instance
		/// </summary>
		public static readonly MultiPrimitiveInfo Instance = new MultiPrimitiveInfo( 8, PrimitiveInfos<T1>.Info, PrimitiveInfos<T2>.Info, PrimitiveInfos<T3>.Info, PrimitiveInfos<T4>.Info, PrimitiveInfos<T5>.Info, PrimitiveInfos<T6>.Info, PrimitiveInfos<T7>.Info, PrimitiveInfos<T8>.Info );
	}
}
