namespace Halfling.Scene.Dim2
{
	public enum AspectMode
	{
		Stretch,
		Crop,
		Enlarge,
		AdjustX,
		AdjustY,
		Letterbox,

		// Names the game uses for the modes above.
		/// <summary>The camera's lens stays whole inside the view (its apothem is kept); the same as <see cref="Enlarge"/>.</summary>
		Apothem = Enlarge,
		/// <summary>The spare viewport dimension is added to the view; the same as <see cref="Enlarge"/>.</summary>
		AddedDimension = Enlarge,
		/// <summary>The camera's aspect ratio is kept and the viewport is barred; the same as <see cref="Letterbox"/>.</summary>
		RatioFixed = Letterbox
	}
}
