using System;
using System.Collections.Generic;

using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene {
	namespace Dim2 {
		namespace Sprites {
			/// <summary>
			/// Sets a sprite on a sprite renderer following the frame rules of an animation.
			/// </summary>
			public partial class SceneSpriteAnimator : SceneComponent {
				/// <summary>
				/// Called when the animation has finished (reached the end in Clamp mode).
				/// </summary>
				public event EventHandler<EventArgs> Finished;

				/// <summary>
				/// Gets or sets the sprite frames for animation.  Must always hold at least one frame.
				/// </summary>
				public ISprite[] Frames {
					get { return p_frames; }
					set {
						if (value == null)
							throw new ArgumentNullException(nameof(value));
						if (value.Length == 0)
							throw new ArgumentException("There must be at least one sprite frame.", nameof(value));
						p_frames = value;
					}
				}

				/// <summary>
				/// Gets or sets the duration of the animation in frames * interval.
				/// </summary>
				public Time Duration {
					get { return Frames.Length * Interval; }
					set { Interval = value / Frames.Length; }
				}

				/// <summary>
				/// Gets or sets how many frames should be drawn per second.
				/// </summary>
				public float FramesPerSecond {
					get { return 1.0f / Interval; }
					set { Interval = 1.0f / value; }
				}

				/// <summary>
				/// Gets or sets the target sprite renderer to send the animation frrames to.
				/// </summary>
				public SceneSpriteRenderer Target {
					get { return p_target; }
					set {
						if (value != p_target) {
							if (p_target != null && IsActive)
								p_target.BeforeDraw -= OnBeforeDraw;
							p_target = value;
							if (p_target != null && IsActive)
								p_target.BeforeDraw += OnBeforeDraw;
						}
					}
				}

				/// <summary>
				/// Gets whether the animation is finished (player reached the end in Clamp mode).
				/// </summary>
				public bool IsFinished {
					get { return WrapMode == AnimationWrapMode.Clamp && FrameTime > Duration; }
				}

				/// <summary>
				/// Gets or sets the update bucket of the component.
				/// </summary>
				public new int UpdateBucket {
					get { return base.UpdateBucket; }
					set { base.UpdateBucket = value; }
				}

				/// <summary>
				/// Initializes a scene sprite animator for an animated sprite.
				/// </summary>
				public SceneSpriteAnimator(IAnimatedSprite animatedSprite, SceneSpriteRenderer target = null) {
					Target = target;
					Running = true;
					SetTo(animatedSprite);
				}

				/// <summary>
				/// Initialize a scene sprite animator for a set of sprite frames.
				/// </summary>
				public SceneSpriteAnimator(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop, SceneSpriteRenderer target = null) {
					Target = target;
					Running = true;
					Frames = frames;
					Interval = interval;
					WrapMode = wrapMode;
				}

				/// <summary>
				/// Gets the frame index for a given time.
				/// </summary>
				public int GetFrame(Time time) {
					if (Interval == Time.Zero)
						return 0;
					var result = 0;
					switch (WrapMode) {
					case AnimationWrapMode.Loop:
						result = Mathx.Wrap((int)(time * FramesPerSecond), 0, Frames.Length - 1);
						break;
					case AnimationWrapMode.Clamp:
						result = Mathx.Clamp((int)(time * FramesPerSecond), 0, Frames.Length - 1);
						break;
					case AnimationWrapMode.PingPong:
						result = Mathx.PingPong((int)(time * FramesPerSecond), 0, Frames.Length - 1);
						break;
					default: throw new NotSupportedException($"AnimationWrapMode '{WrapMode}' is not supported.");
					}
					return Mathx.Min(result, Frames.Length - 1);
				}

				/// <summary>
				/// Gets the sprite frame for a given time.
				/// </summary>
				public ISprite GetSprite(Time time) {
					return Frames[GetFrame(time)];
				}

				/// <summary>
				/// Initializes animation properties from an animated sprite.
				/// </summary>
				public void SetTo(IAnimatedSprite animatedSprite) {
					if (animatedSprite == null)
						throw new ArgumentNullException(nameof(animatedSprite));
					Frames = animatedSprite.Frames;
					Interval = animatedSprite.Interval;
					WrapMode = animatedSprite.WrapMode;
				}

				protected override void Update(SceneRoot root) {
					if (Running) {
						var oldTime = FrameTime;
						FrameTime += root.Clock.DeltaTime;
						if (WrapMode == AnimationWrapMode.Clamp && oldTime <= Duration && FrameTime > Duration) {
							if (UnparentWhenFinished)
								Target.Node.Parent = null;
							Finished?.Invoke(this, EventArgs.Empty);
						}
					}
				}

				protected override void OnComponentActivated() {
					if (Target != null)
						Target.BeforeDraw += OnBeforeDraw;
				}

				protected override void OnComponentDeactivated() {
					if (Target != null)
						Target.BeforeDraw -= OnBeforeDraw;
				}

				private void OnBeforeDraw(object sender, DrawEventArgs e) {
					var sprite = GetSprite(FrameTime);
					Target.CopyFrom(sprite);
				}

				protected override SceneComponent GetClone(IDictionary<object, object> clones) {
					return new SceneSpriteAnimator((IAnimatedSprite)this, (SceneSpriteRenderer)Target?.Clone(clones)) {
						FrameTime = FrameTime,
						Running = Running,
						UnparentWhenFinished = UnparentWhenFinished
					};
				}
			}
		}
	}
}
