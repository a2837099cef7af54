namespace Halfling.Scene.Dim2
{
	public enum AspectMode
	{
		Stretch,
		Crop,
		Enlarge,
		AdjustX,
		AdjustY,
		Letterbox
	}
}
