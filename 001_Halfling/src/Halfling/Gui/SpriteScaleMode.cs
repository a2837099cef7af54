namespace Halfling.Gui
{
	/// <summary>
	/// How a sprite is scaled into the rect of the widget that shows it.
	/// </summary>
	public enum SpriteScaleMode
	{
		/// <summary>Drawn at its own size.</summary>
		None,
		/// <summary>Stretched to fill the rect, ignoring aspect.</summary>
		StretchNoAspect,
		/// <summary>As large as fits inside the rect, keeping aspect.</summary>
		FitMaintainAspect,
		/// <summary>Covers the whole rect, keeping aspect.</summary>
		FillMaintainAspect,
		/// <summary>Only scaled down, keeping aspect, when larger than the rect.</summary>
		ScaleDown,
		/// <summary>Drawn at its own size, centered.</summary>
		Center,

		#region Alternate names
		Unscaled = None,
		AsIs = None,
		Internal = None,
		StretchInner = StretchNoAspect,
		StretchFit = StretchNoAspect,
		Content = StretchNoAspect,
		Fit = FitMaintainAspect,
		ScaleToFit = FitMaintainAspect,
		Aspect = FitMaintainAspect,
		Cover = FillMaintainAspect,
		#endregion
	}
}
