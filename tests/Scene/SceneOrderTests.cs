/*
 * Checks the 2D scene's ordering. Components update and draw in ascending bucket number whatever
 * order they were added in. A custom handler replaces the per-component updates of its bucket, and
 * deactivated components leave the update. The tests also check that a transform-change handler
 * sees the new world transform and that a node whose SpriteAnimator has no target can be cloned.
 * Recorder components log every call, so each test compares the log with the order it expects.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Null;
using Halfling.Scene.Dim2;
using Halfling.Windows;
using Halfling.Windows.Null;
using Xunit;

namespace Halfling.Tests.Scene
{
	public class SceneOrderTests
	{
		/// <summary>A component that writes its name to a log when the scene updates or draws it.</summary>
		private sealed class Recorder : Component
		{
			private readonly string _name;
			private readonly List<string> _log;

			/// <summary>
			/// Each Recorder takes its update and render buckets here, so each test sets the order
			/// it expects through the constructor arguments.
			/// </summary>
			public Recorder(string name, List<string> log, int updateBucket, int renderBucket)
			{
				_name = name;
				_log = log;
				UpdateBucket = updateBucket;
				RenderBucket = renderBucket;
			}

			protected override void Update(SceneRoot root) => _log.Add("update " + _name);

			protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect) => _log.Add("draw " + _name);
		}

		private static SceneRoot NewSceneWith(List<string> log, params Recorder[] components)
		{
			var root = new SceneRoot("test", 1f / 60f);
			var node = new Node("things");
			root.Children.Add(node);
			foreach (var c in components)
				node.Components.Add(c);
			return root;
		}

		[Fact]
		public void SceneUpdatesAndDrawsComponentsInBucketOrderNotInTheOrderTheyWereAdded()
		{
			var log = new List<string>();
			var root = NewSceneWith(log,
				new Recorder("a", log, updateBucket: 5, renderBucket: -2),
				new Recorder("b", log, updateBucket: -1, renderBucket: 7),
				new Recorder("c", log, updateBucket: 3, renderBucket: 0));

			root.Update();
			// Update buckets -1, 3 and 5 belong to b, c and a, so updates run in that order.
			Assert.Equal(new[] { "update b", "update c", "update a" }, log);

			log.Clear();
			// Draw uses App.Graphics, so a NullGraphicsManager is set only for this draw and
			// cleared in finally, so other tests never see it.
			App.Graphics = new NullGraphicsManager(new NullWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(320, 200),
				ScreenMode.Default, false, VSyncMode.Off, AntialiasMode.None, 0, 0, "scene test"));
			try
			{
				root.Draw(null, null, new Rect(-100f, -100f, 200f, 200f), uint.MaxValue);
			}
			finally
			{
				App.Graphics = null;
			}
			// Render buckets -2, 0 and 7 belong to a, c and b.
			Assert.Equal(new[] { "draw a", "draw c", "draw b" }, log);
		}

		[Fact]
		public void CustomBucketHandlerTakesOverItsBucketAndDeactivatedComponentsLeaveTheUpdate()
		{
			var log = new List<string>();
			var b = new Recorder("b", log, updateBucket: 3, renderBucket: 0);
			var c = new Recorder("c", log, updateBucket: 3, renderBucket: 0);
			var root = NewSceneWith(log, new Recorder("a", log, updateBucket: 1, renderBucket: 0), b, c, new Recorder("d", log, updateBucket: 5, renderBucket: 0));
			// Bucket 3 holds b and c. The handler gets one call with count 2 instead of their two
			// updates.
			root.SetCustomUpdateBucketHandler(3, (objects, start, count) => log.Add("handler " + count));

			root.Update();
			Assert.Equal(new[] { "update a", "handler 2", "update d" }, log);

			log.Clear();
			root.SetCustomUpdateBucketHandler(3, null);
			// With the handler removed and c inactive, only b remains in bucket 3.
			c.ComponentActive = false;
			root.Update();
			Assert.Equal(new[] { "update a", "update b", "update d" }, log);

			// An update that empties the next bucket: that bucket is skipped, and the one after it still updates.
			log.Clear();
			// Replacing bucket 1 also replaces a's update. The handler deactivates b, the only
			// active component in bucket 3, so that bucket is skipped and d still updates.
			root.SetCustomUpdateBucketHandler(1, (objects, start, count) => b.ComponentActive = false);
			root.Update();
			Assert.Equal(new[] { "update d" }, log);
		}

		[Fact]
		public void AHandlerOfLocalTransformChangedReadsTheNewWorldTransform()
		{
			var parent = new Node("ship") { Location = new Vector2D(100, 0) };
			var child = new Node("turret") { Location = new Vector2D(5, 0) };
			parent.Children.Add(child);
			Assert.Equal(new Vector2D(105, 0), child.TransformPointToWorld(Vector2D.Zero));
			Vector2D seen = Vector2D.Zero;
			// The handler reads the world transform inside the event; expecting 107 means the
			// world transform is already recomputed when the event fires.
			child.LocalTransformChanged += (s, e) => seen = child.TransformPointToWorld(Vector2D.Zero);

			child.Location = new Vector2D(7, 0);

			Assert.Equal(new Vector2D(107, 0), seen);
		}

		[Fact]
		public void ANodeWithAnAnimatorThatHasNoTargetYetCanBeCloned()
		{
			var node = new Node("explosion");
			node.Components.Add(new SpriteAnimator(new ISprite[] { new Sprite() }, 0.1f));

			Node clone = node.Clone();

			// The clone must hold exactly one SpriteAnimator, and its Target must still be null.
			Assert.Null(Assert.IsType<SpriteAnimator>(Assert.Single(clone.Components)).Target);
		}
	}
}
