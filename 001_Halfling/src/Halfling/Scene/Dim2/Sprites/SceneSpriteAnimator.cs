/*
 * Plays a frame sequence on a sprite renderer. Each update while Running advances FrameTime by the
 * scene clock's delta, and just before the target renderer draws, the frame for the current
 * FrameTime is copied into it. The frame index comes from FrameTime, the interval between frames
 * and WrapMode. In Clamp mode, the update in which FrameTime first passes Duration raises Finished
 * and can detach the target's node from its parent; the BeforeDraw subscription exists only while
 * the component is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene.Dim2.Sprites
{
	public partial class SceneSpriteAnimator : SceneComponent
	{
		public event EventHandler<EventArgs> Finished = null;

		public ISprite[] Frames
		{
			get => p_frames;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (value.Length == 0)
					throw new ArgumentException("There must be at least one sprite frame.", nameof(value));
				p_frames = value;
			}
		}

		public Time Duration
		{
			// Duration and FramesPerSecond are both views of Interval: 8 frames at 0.1 s give a
			// Duration of 0.8 s and 10 frames per second, and setting Duration to 1.6 s makes
			// Interval 0.2 s.
			get => Frames.Length * Interval;
			set => Interval = value / Frames.Length;
		}

		public float FramesPerSecond
		{
			get => 1f / Interval;
			set => Interval = 1f / value;
		}

		public SceneSpriteRenderer Target
		{
			get => p_target;
			set
			{
				// The subscription moves only while active; while inactive, OnComponentActivated
				// later subscribes to whichever target is current.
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
		/// True only in Clamp mode once FrameTime is past Duration.
		/// </summary>
		public bool IsFinished => WrapMode == AnimationWrapMode.Clamp && FrameTime > Duration;

		public int UpdateBucket
		{
			get => base.UpdateBucket;
			set => base.UpdateBucket = value;
		}

		public SceneSpriteAnimator(IAnimatedSprite animatedSprite, SceneSpriteRenderer target = null)
		{
			Target = target;
			// Starts running; the animated sprite supplies frames, interval and wrap mode.
			Running = true;
			SetTo(animatedSprite);
		}

		public SceneSpriteAnimator(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop,
			SceneSpriteRenderer target = null)
		{
			Target = target;
			Running = true;
			Frames = frames;
			Interval = interval;
			WrapMode = wrapMode;
		}

		public int GetFrame(Time time)
		{
			// A zero interval would make FramesPerSecond infinite, so the first frame is used.
			if (Interval == Time.Zero)
				return 0;
			int frame;
			switch (WrapMode)
			{
				case AnimationWrapMode.Loop:
					// The index is the time times frames per second, truncated, so at 10 frames
					// per second 0.35 s gives frame 3. The wrap mode decides what happens past the
					// last index.
					frame = Mathx.Wrap((int)(time * FramesPerSecond), 0, Frames.Length - 1);
					break;
				case AnimationWrapMode.Clamp:
					frame = Mathx.Clamp((int)(time * FramesPerSecond), 0, Frames.Length - 1);
					break;
				case AnimationWrapMode.PingPong:
					frame = Mathx.PingPong((int)(time * FramesPerSecond), 0, Frames.Length - 1);
					break;
				default:
					throw new NotSupportedException(string.Format("AnimationWrapMode '{0}' is not supported.", WrapMode));
			}
			// Caps the result at the last index whatever the mode returned.
			return Mathx.Min(frame, Frames.Length - 1);
		}

		public ISprite GetSprite(Time time)
		{
			return Frames[GetFrame(time)];
		}

		public void SetTo(IAnimatedSprite animatedSprite)
		{
			if (animatedSprite == null)
				throw new ArgumentNullException(nameof(animatedSprite));
			Frames = animatedSprite.Frames;
			Interval = animatedSprite.Interval;
			WrapMode = animatedSprite.WrapMode;
		}

		protected override void Update(SceneRoot root)
		{
			if (Running)
			{
				var oldFrameTime = FrameTime;
				FrameTime += root.Clock.DeltaTime;

				// Fires only on the update that crosses Duration, so Finished is raised once per
				// crossing; UnparentWhenFinished requires Target to be set.
				if (WrapMode == AnimationWrapMode.Clamp &&
					oldFrameTime <= Duration && FrameTime > Duration)
				{
					if (UnparentWhenFinished)
						Target.Node.Parent = null;
					Finished?.Invoke(this, EventArgs.Empty);
				}
			}
		}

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
			var sprite = GetSprite(FrameTime);
			Target.CopyFrom(sprite);
		}

		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			// The clone is built from this animator as an IAnimatedSprite, so frames, interval and
			// wrap mode carry over, and the target is cloned through the same clones map.
			// FrameTime, Running and UnparentWhenFinished are copied afterwards because the
			// constructor sets Running to true.
			return new SceneSpriteAnimator((IAnimatedSprite)this, (SceneSpriteRenderer)Target?.Clone(clones))
			{
				FrameTime = FrameTime,
				Running = Running,
				UnparentWhenFinished = UnparentWhenFinished
			};
		}
	}
}
