namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// A ship statistic as the build interface shows it in a stat bar: how much is provided against the least the
	/// ship needs and the ideal amount (for example crew).
	/// </summary>
	internal struct PartUIStats
	{
		/// <summary>The least the ship needs; less shows red.</summary>
		public float Min;

		/// <summary>The amount the ship would ideally have.</summary>
		public float Ideal;

		/// <summary>The amount the ship has or will have.</summary>
		public float Provided;

		public PartUIStats(float min, float ideal, float provided)
		{
			Min = min;
			Ideal = ideal;
			Provided = provided;
		}

		public override string ToString()
		{
			return $"{Provided} (min {Min}, ideal {Ideal})";
		}
	}
}
