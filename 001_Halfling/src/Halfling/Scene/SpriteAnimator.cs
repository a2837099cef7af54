using System;
using System.Collections.Generic;
using Halfling.Timing;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that animates a sprite renderer.
	/// </summary>
	public partial class SpriteAnimator : Component
	{
		#region Public interface

		/// <summary>
		/// Gets or sets the sprite frames of this animator.
		/// </summary>
		/// <value>
		/// The sprite frames of this animator.
		/// </value>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// The number of frames of sprite frames is zero.
		/// </exception>
		public ISprite[] Frames
		{
			get { return p_frames; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.Length == 0)
					throw new ArgumentException(
						"There must be at least one sprite frame.", "value");
				p_frames = value;
			}
		}
		/// <summary>
		/// Gets or sets the length of the animation.
		/// </summary>
		/// <value>
		/// The length of the animation.
		/// </value>
		public Time TimeLength
		{
			get { return Frames.Length * (float)Interval; }
			set { Interval = (Time)(value / (Time)(float)Frames.Length); }
		}
		/// <summary>
		/// Gets or sets the sprite renderer targeted by this animator.
		/// </summary>
		public SpriteRenderer Target
		{
			get { return p_target; }
			set
			{
				if (value != p_target)
				{
					if (p_target != null && IsActive)
						p_target.BeforeDraw -= OnBeforeDraw;
					p_target = value;
					if (p_target != null && IsActive)
						p_target.BeforeDraw += OnBeforeDraw;
				}
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance has finished animating.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has finished animating; otherwise, <c>false</c>.
		/// </value>
		public bool IsFinished
		{
			get { return WrapMode == AnimationWrapMode.Clamp && FrameTime > TimeLength; }
		}
		/// <summary>
		/// Gets or sets the bucket of this component's <see cref="Component.Update"/> method.
		/// </summary>
		/// <value>
		/// The bucket of this component's <see cref="Component.Update"/> method.
		/// </value>
		public new int UpdateBucket
		{
			get { return base.UpdateBucket; }
			set { base.UpdateBucket = value; }
		}

		/// <summary>
		/// Occurs when this component's animation finishes playing.
		/// </summary>
		public event EventHandler<EventArgs> Finished;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpriteAnimator"/> class.
		/// </summary>
		/// <param name="animatedSprite">The animated sprite to configure this animator to animate.</param>
		/// <param name="target">The sprite renderer targeted by this animator.</param>
		public SpriteAnimator(IAnimatedSprite animatedSprite, SpriteRenderer target = null)
		{
			Target = target;
			Running = true;
			SetTo(animatedSprite);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpriteAnimator"/> class.
		/// </summary>
		/// <param name="frames">The sprite frames of this animator.</param>
		/// <param name="interval">The time interval between sprite frames.</param>
		/// <param name="wrapMode">The wrap mode by which animation time outside bounds is handled.</param>
		/// <param name="target">The sprite renderer targeted by this animator.</param>
		public SpriteAnimator(ISprite[] frames, Time interval,
			AnimationWrapMode wrapMode = AnimationWrapMode.Loop, SpriteRenderer target = null)
		{
			Target = target;
			Running = true;
			Frames = frames;
			Interval = interval;
			WrapMode = wrapMode;
		}

		/// <summary>
		/// Gets the frame at the specified time.
		/// </summary>
		/// <param name="time">The time from which to retrieve the frame.</param>
		/// <returns>The index of the frame at the specified time of this animator.</returns>
		public int GetFrame(Time time)
		{
			if (Interval == Time.Zero)
				return 0;
			int frame;
			switch (WrapMode)
			{
			case AnimationWrapMode.Loop:
				frame = (int)((Time)Mathx.Wrap((float)time, 0.0f, (float)TimeLength) / Interval);
				break;
			case AnimationWrapMode.Clamp:
				frame = (int)((Time)Mathx.Clamp((float)time, 0.0f, (float)TimeLength) / Interval);
				break;
			case AnimationWrapMode.PingPong:
				frame = (int)((Time)Mathx.PingPong((float)time, 0.0f, (float)TimeLength) / Interval);
				break;
			default:
				throw new NotSupportedException(string.Format(
					"AnimationWrapMode '{0}' is not supported.", WrapMode));
			}
			return Mathx.Min(frame, Frames.Length - 1);
		}
		/// <summary>
		/// Gets the sprite frame of this animator at the specified time.
		/// </summary>
		/// <param name="time">The time from which to retrieve the sprite frame.</param>
		public ISprite GetSprite(Time time)
		{
			return Frames[GetFrame(time)];
		}
		/// <summary>
		/// Sets the frames, interval, and wrap mode of this animator to those of the specified
		/// animated sprite.
		/// </summary>
		/// <param name="animatedSprite">
		/// The animated sprite to configure this animator to animate.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="animatedSprite"/> is <c>null</c>.
		/// </exception>
		public void SetTo(IAnimatedSprite animatedSprite)
		{
			if (animatedSprite == null)
				throw new ArgumentNullException("animatedSprite");
			Frames = animatedSprite.Frames;
			Interval = animatedSprite.Interval;
			WrapMode = animatedSprite.WrapMode;
		}

		#endregion

		#region Partial implementation

		#region Update logic

		protected override void Update(SceneRoot root)
		{
			if (Running)
			{
				Time lastFrameTime = FrameTime;
				FrameTime += root.Clock.DeltaTime;
				if (WrapMode == AnimationWrapMode.Clamp &&
					lastFrameTime <= TimeLength && FrameTime > TimeLength)
				{
					if (UnparentWhenFinished)
						Target.Node.Parent = null;
					if (Finished != null)
						Finished(this, EventArgs.Empty);
				}
			}
		}

		#endregion

		#region Other events and functions

		protected override void OnComponentActivated()
		{
			if (Target != null)
				Target.BeforeDraw += OnBeforeDraw;
		}
		protected override void OnComponentDeactivated()
		{
			if (Target != null)
				Target.BeforeDraw -= OnBeforeDraw;
		}

		private void OnBeforeDraw(object sender, DrawEventArgs e)
		{
			ISprite frame = GetSprite(FrameTime);
			Target.CopyFrom(frame);
		}

		#endregion

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			return new SpriteAnimator(this, Target == null ? null : (SpriteRenderer)Target.Clone(clones))
			{
				FrameTime = FrameTime,
				Running = Running,
				UnparentWhenFinished = UnparentWhenFinished
			};
		}

		#endregion
	}
}
