namespace Halfling.Graphics
{
	/// <summary>
	/// How often the data of a graphics resource (buffer, texture) is expected to change.
	/// </summary>
	public enum PerformanceMode
	{
		/// <summary>Written once, never changed.</summary>
		Immutable,
		/// <summary>Changed rarely.</summary>
		Static,
		/// <summary>Changed often.</summary>
		Dynamic,
		/// <summary>Rewritten whole, every frame.</summary>
		DynamicDiscard,
		/// <summary>Appended to, every frame.</summary>
		DynamicStreaming,

		#region Alternate names
		Default = Static,
		VeryFrequent = DynamicDiscard,
		DynamicWithArrays = Dynamic,
		DynamicDiscardWithArrays = DynamicDiscard,
		EnableDynamicVertexBuffers = Dynamic,
		CreateDevelopmentAssets = Static,
		CreateDebugAssetsWhereNeeded = Static,
		#endregion
	}
}
