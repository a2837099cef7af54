namespace Halfling.Graphics
{
	/// <summary>
	/// The constant ID form of the event arguments, which ShaderConstantCollection raises.
	/// </summary>
	public partial class ShaderConstantEventArgs
	{
		#region ID

		/// <summary>Gets the ID of the affected shader constant.</summary>
		public ShaderConstantID ID { get; private set; }

		public ShaderConstantEventArgs(ShaderConstantID id, ShaderConstantType type)
		{
			ID = id;
			Name = id.GetConstantName(type);
			Type = type;
		}

		#endregion
	}
}
