/*
 * Each test builds a new headless app with the Linux platform, an 800 x 600 window and the Null
 * graphics manager, and puts one 100 x 50 widget in a GuiRoot. It then calls GuiRoot.Draw by hand,
 * and each call steps the widget's animator once. Influencer weights come from lambdas that read a
 * local variable, so a test can change the weight between draws. Dispose clears the App globals so
 * that every test starts from none.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Null;
using Halfling.Gui;
using Halfling.Gui.Animation;
using Halfling.Windows;
using Xunit;

namespace Halfling.Tests.Gui
{
	/// <summary>
	/// A widget's animator in a GuiRoot drawn on the headless platform: influencers are asked for their weight each
	/// draw, their values are applied to the widget's render settings, and finished ones are removed.
	/// </summary>
	public class AnimationTests : IDisposable
	{
		private readonly GuiRoot _gui;
		private readonly Widget _widget;

		public AnimationTests()
		{
			Halfling.Platforms.Platform platform = Halfling.Platforms.Platform.Create(OSPlatform.Linux);
			App.Platform = platform;
			App.Window = platform.CreateWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(800, 600));
			// The cast throws InvalidCastException if the platform returns any graphics manager
			// other than the Null one.
			App.Graphics = (NullGraphicsManager)platform.CreateGraphicsManager(App.Window);

			_gui = new GuiRoot();
			_widget = new Widget(null) { LocalRect = new Rect(10, 10, 100, 50) };
			_gui.AddChild(_widget);
		}

		public void Dispose()
		{
			App.Graphics = null;
			App.Window = null;
			App.Platform = null;
		}

		[Fact]
		public void InfluencersBlendIntoRenderSettingsAndAreRemovedWhenDone()
		{
			// Both influencers read this same local, so one assignment changes both of their
			// weights before the next draw.
			float? weight = 1f;
			Task done = _widget.Animator.AddActiveInfluencer(new ColorInfluencer(Color.TransparentWhite, () => weight));
			_widget.Animator.AddActiveInfluencer(new OffsetInfluencer(new Vector2D(0, 50), () => weight));

			_gui.Draw();
			Assert.Equal(0f, _widget.RenderSettings.ColorScale.A);
			Assert.Equal(50f, _widget.RenderSettings.LocationOffset.Y);

			// Below full weight the widget's own value makes up the rest.
			weight = 0.25f;
			_gui.Draw();
			// Weight 0.25 blends the influencer's alpha of 0 with the widget's own 1, giving 0.25
			// * 0 + 0.75 * 1 = 0.75. The offset becomes 0.25 * 50 = 12.5.
			Assert.Equal(0.75f, _widget.RenderSettings.ColorScale.A, 3);
			Assert.Equal(12.5f, _widget.RenderSettings.LocationOffset.Y, 3);

			// A null weight ends the influencers: the widget gets its own values back.
			weight = null;
			_gui.Draw();
			_gui.Draw();
			Assert.False(_widget.Animator.HasActiveInfluencers);
			// Only the colour influencer's task is kept, and it completes once that influencer has
			// been dropped.
			Assert.True(done.IsCompleted);
			Assert.Equal(Color.White, _widget.RenderSettings.ColorScale);
			Assert.Equal(Vector2D.Zero, _widget.RenderSettings.LocationOffset);
		}

		[Fact]
		public void RemovingAnInfluencerCompletesItsTask()
		{
			var influencer = new ColorInfluencer(Color.TransparentWhite, () => 1f);
			Task done = _widget.Animator.AddActiveInfluencer(influencer);

			Assert.True(_widget.Animator.RemoveActiveInfluencer(influencer));
			Assert.True(done.IsCompleted);
		}

		[Fact]
		public void InactiveAnimatorStopsAnimatingUntilActivatedAgain()
		{
			float? weight = 1f;
			_widget.Animator.AddActiveInfluencer(new ColorInfluencer(Color.TransparentWhite, () => weight));
			_gui.Draw();
			Assert.Equal(0f, _widget.RenderSettings.ColorScale.A);

			_widget.Animator.ComponentActive = false;
			weight = 0.5f;
			// With the animator inactive, this draw leaves alpha at the 0 from the last active
			// draw, even though the weight is now 0.5, and the influencer stays in the list.
			_gui.Draw();
			Assert.Equal(0f, _widget.RenderSettings.ColorScale.A);
			Assert.True(_widget.Animator.HasActiveInfluencers);

			_widget.Animator.ComponentActive = true;
			_gui.Draw();
			// The next active draw applies the new weight: 0.5 * 0 + 0.5 * 1 = 0.5.
			Assert.Equal(0.5f, _widget.RenderSettings.ColorScale.A, 3);
		}

		[Fact]
		public void ACallbackThatAddsItselfAgainWaitsForTheNextDrawWhileALaterOneRunsInThisDraw()
		{
			int runs = 0, later = 0;
			GuiRootCallback animate = null;
			animate = r =>
			{
				// The callback adds itself again at its own priority, 500, with a cap of 100 runs.
				// The test expects one run per Draw, so that new copy waits for the next draw.
				if (++runs < 100) r.AddOneTimePreDrawCallback(animate, 500);
				// This callback is added at 700 while the 500 one is running, and it still runs in
				// the same draw, so later reaches 1.
				r.AddOneTimePreDrawCallback(_ => later++, 700);
			};
			_gui.AddOneTimePreDrawCallback(animate, 500);

			_gui.Draw();
			Assert.Equal(1, runs);
			Assert.Equal(1, later);
		}
	}
}
