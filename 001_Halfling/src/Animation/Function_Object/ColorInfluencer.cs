using Halfling.Graphics;
using Halfling.Gui.Components.Animation;
using Halfling.Timing;

namespace Halfling.Gui.Animation
{
	/// <summary>
	///     Influences the color channels of an animator toward a <see cref="Color" />, weighted by a weight function.
	/// </summary>
	public partial class ColorInfluencer
	{
		public ColorInfluencer( Color color, [NotNull] InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false,
		                        ColorChannelMask mask = ColorChannelMask.All )
		{
			if( weightFunc == null )
				throw new System.ArgumentNullException( nameof(weightFunc) );

			Color = color;
			_weightFunc = weightFunc;
			Mask = mask;
			ForceWidgetRendering = forceWidgetRendering;
		}

		public bool AddPropertyValues( [NotNull] IAnimatorPropertyValues values )
		{
			float? weight = _weightFunc.Invoke();
			if( weight != null )
			{
				if( ( Mask & ColorChannelMask.R ) != 0 )
					values.AddValue( AnimProps.Red, Color.R, weight.Value );

				if( ( Mask & ColorChannelMask.G ) != 0 )
					values.AddValue( AnimProps.Green, Color.G, weight.Value );

				if( ( Mask & ColorChannelMask.B ) != 0 )
					values.AddValue( AnimProps.Blue, Color.B, weight.Value );

				if( ( Mask & ColorChannelMask.A ) != 0 )
					values.AddValue( AnimProps.Alpha, Color.A, weight.Value );

				return true;
			}

			return false;
		}

		/// <summary>
		///     Creates an <see cref="ColorInfluencer" /> that linearly tweens from a given <see cref="Color" /> over a
		///     given duration.
		/// </summary>
		/// <param name="color">The starting <see cref="Color" />.</param>
		/// <param name="duration">The duration of the tween.</param>
		/// <param name="easing">The method of tween easing to apply, as an <see cref="EasingFunc" />, or <c>null</c> for linear.</param>
		/// <param name="forceWidgetRendering">Whether rendering related to this influencer must be done to a <see cref="Widget" />.</param>
		/// <param name="mask">The mask of <see cref="ColorChannel" />s that are affected by this influencer.</param>
		/// <param name="clock">The clock used to measure time.</param>
		public static ColorInfluencer TweenFrom( Color color, Time duration, [CanBeNull] EasingFunc easing = null,
		                                         bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All,
		                                         [CanBeNull] Clock clock = null )
		{
			if( clock == null )
				clock = App.Clock;

			Time startTime = clock.Time;
			Time endTime = startTime + duration;

			return new ColorInfluencer( color,
			                            () =>
			                            {
				                            Time currTime = clock.Time;

				                            if( currTime >= endTime )
					                            return null;

				                            if( easing != null )
					                            return easing( 1f, 0f, Mathx.InverseLerp( (float) startTime, (float) endTime, (float) currTime ) );
				                            return Mathx.InverseLerp( (float) endTime, (float) startTime, (float) currTime );
			                            },
			                            forceWidgetRendering, mask );
		}

		/// <summary>
		///     Creates an <see cref="ColorInfluencer" /> that linearly tweens to a given <see cref="Color" /> over a
		///     given duration.
		/// </summary>
		/// <param name="color">The new <see cref="Color" />.</param>
		/// <param name="duration">The duration of the tween.</param>
		/// <param name="easing">The method of tween easing to apply, as an <see cref="EasingFunc" />, or <c>null</c> for linear.</param>
		/// <param name="forceWidgetRendering">Whether rendering related to this influencer must be done to a <see cref="Widget" />.</param>
		/// <param name="mask">The mask of <see cref="ColorChannel" />s that are affected by this influencer.</param>
		/// <param name="clock">The clock used to measure time.</param>
		public static ColorInfluencer TweenTo( Color color, Time duration, [CanBeNull] EasingFunc easing = null,
		                                       bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All,
		                                       [CanBeNull] Clock clock = null )
		{
			if( clock == null )
				clock = App.Clock;

			Time startTime = clock.Time;
			Time endTime = startTime + duration;

			return new ColorInfluencer( color,
			                            () =>
			                            {
				                            Time currTime = clock.Time;

				                            if( currTime >= endTime )
					                            return null;

				                            if( easing != null )
					                            return easing( 0f, 1f, Mathx.InverseLerp( (float) startTime, (float) endTime, (float) currTime ) );
				                            return Mathx.InverseLerp( (float) startTime, (float) endTime, (float) currTime );
			                            },
			                            forceWidgetRendering, mask );
		}
	}
}
