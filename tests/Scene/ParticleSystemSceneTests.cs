/*
 * Runs particle systems end to end: an emitter driven by a scene component under a Director run
 * loop, UV updaters feeding the quad renderer, and the two ways ParticleSystemState deletes
 * particles. Tests set the static App services themselves and clear them in finally blocks,
 * because those services are shared by the whole process. EmitterComponent advances the emitter
 * and then the system by a fixed step and records the particle count. SceneState updates the scene
 * root each frame and asks the director to exit after a given frame count.
 */
using System.Collections.Generic;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics.Null;
using Halfling.Particles;
using Halfling.Particles.Renderers;
using Halfling.Particles.Updaters;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using Halfling.Windows;
using Halfling.Windows.Null;
using Xunit;

namespace Halfling.Tests.Scene
{
	public class ParticleSystemSceneTests
	{
		/// <summary>A scene component that runs an emitter into a particle system each update, as the game's effects do.</summary>
		private sealed class EmitterComponent : Component
		{
			private readonly ParticleEmitter _emitter;
			private readonly ParticleSystem _system;
			private readonly Time _step;

			public List<int> CountAfterUpdate { get; } = new List<int>();

			public EmitterComponent(ParticleEmitter emitter, ParticleSystem system, Time step)
			{
				_emitter = emitter;
				_system = system;
				_step = step;
			}

			/// <summary>
			/// The emitter runs before the system, so particles spawned this frame are updated once
			/// before the count is taken.
			/// </summary>
			protected override void Update(SceneRoot root)
			{
				_emitter.Update(_step);
				_system.Update(_step);
				CountAfterUpdate.Add(_system.ParticleCount);
			}
		}

		/// <summary>An app state that updates a scene each frame and ends the run after a number of frames.</summary>
		private sealed class SceneState : AppState
		{
			private readonly SceneRoot _root;
			private readonly Director _director;
			private readonly int _frames;
			/// <summary>
			/// Compared after the increment, so Exit is requested during the frame whose number
			/// equals _frames.
			/// </summary>
			private int _frame;

			public SceneState(SceneRoot root, Director director, int frames)
			{
				_root = root;
				_director = director;
				_frames = frames;
			}

			protected override void Update(StateMethodInvoker updateParent)
			{
				_root.Update();
				if (++_frame == _frames)
					_director.Exit();
				updateParent();
			}
		}

		[Fact]
		public void EmitterInASceneSpawnsParticlesEachFrameAndTheLifetimeUpdaterRemovesTheExpiredOnes()
		{
			// 8 particles/s at 0.25 s a frame: 2 new particles a frame; a 0.6 s life ages 5/12 a frame,
			// so a particle lives through two updates and is deleted on its third.
			var life = ParticleDataID.Allocate("scene test life");
			var systemDef = new ParticleSystemDef();
			systemDef.Updaters.Add(new ParticleLifetime { Enabled = true, LifeInOut = life, Lifetime = 0.6f });
			// No graphics manager; this test never draws.
			var system = new ParticleSystem(null, systemDef);
			var emitterDef = new ParticleEmitterDef { EmitPerSecond = 8f };
			var component = new EmitterComponent(new ParticleEmitter(emitterDef, system), system, 0.25f);

			// The root's 1/60 s step does not drive the particles; the component uses its own 0.25
			// s.
			var root = new SceneRoot("particles", 1f / 60f);
			var node = new Node("effect");
			root.Children.Add(node);
			node.Components.Add(component);

			// Only a window is left set for the run; the other App services are cleared.
			App.Clock = null;
			App.Audio = null;
			App.Input = null;
			App.Graphics = null;
			App.Window = new NullWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(320, 200), ScreenMode.Default,
				false, VSyncMode.Off, AntialiasMode.None, 0, 0, "particle test");
			try
			{
				var director = new Director();
				// The loop body is empty: iterating the run to its end drives the frames, and the
				// run ends once SceneState calls Exit on the fifth.
				foreach (var _ in director.GetRunIterator(new SceneState(root, director, 5)))
				{
				}
			}
			finally
			{
				App.Window = null;
				system.Dispose();
			}

			// Two after the first frame; each later frame adds 2 and drops the 2 on their third
			// update, holding at 4.
			Assert.Equal(new[] { 2, 4, 4, 4, 4 }, component.CountAfterUpdate);
		}

		[Fact]
		public unsafe void UvUpdatersPickEachParticlesSpriteAndFrameAndTheQuadRendererDrawsThem()
		{
			// A 64x32 sheet of 16x16 sprites, 4 a row; the animation's frames are its first 3 sprites at 4 frames/s.
			var sprite = ParticleDataID.Allocate("uv test sprite");
			var time = ParticleDataID.Allocate("uv test time");
			var spriteUv = ParticleDataID.Allocate("uv test sprite rect");
			var frameUv = ParticleDataID.Allocate("uv test frame rect");
			var sheet = new IntVector2D(64, 32);
			var size = new IntVector2D(16, 16);
			App.Window = new NullWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(320, 200), ScreenMode.Default,
				false, VSyncMode.Off, AntialiasMode.None, 0, 0, "uv test");
			var gfx = new NullGraphicsManager(App.Window);
			App.Graphics = gfx;
			var def = new ParticleSystemDef { Renderer = new StandardParticleQuadRenderer { UvRectIn = spriteUv } };
			// Each of the 16x16 sprites covers 16/64 = 0.25 of the sheet's width and 16/32 = 0.5
			// of its height, four to a row.
			def.Updaters.Add(new ParticleUvSprites { Enabled = true, SpriteIndexIn = sprite, UvRectOut = spriteUv, TextureSize = sheet,
				SpriteSize = size, SpriteCount = 8, SpritesPerRow = 4 });
			def.Updaters.Add(new ParticleUvAnimation { Enabled = true, TimeIn = time, UvRectOut = frameUv, Framerate = 4f, TextureSize = sheet,
				FrameSize = size, FrameCount = 3, FramesPerRow = 4 });
			// Emission is off, so only the one-shot particles exist.
			var system = new ParticleSystem(gfx, def) { EnableEmission = false };
			try
			{
				system.EmitOneShot(3, 0f);
				// Pointers into the per-particle data columns; writing through them sets each
				// particle's inputs before the update.
				var sprites = (int*)system.State.GetParticleData(sprite, ParticleDataType.Int);
				var times = (float*)system.State.GetParticleData(time, ParticleDataType.Float);
				(sprites[0], sprites[1], sprites[2]) = (0, 5, 9);
				(times[0], times[1], times[2]) = (0.3f, 0.6f, 2f);
				// A zero-length update still runs both UV updaters and fills their rect columns.
				system.Update(0f);
				// The renderer reads the sprite rects through UvRectIn; the frame rects are only
				// checked, not drawn.
				system.Draw();

				var spriteRects = (Rect*)system.State.GetParticleData(spriteUv, ParticleDataType.Vector4D);
				Assert.Equal(new Rect(0f, 0f, 0.25f, 0.5f), spriteRects[0]);
				Assert.Equal(new Rect(0.25f, 0.5f, 0.25f, 0.5f), spriteRects[1]);   // sprite 5: 2nd row, 2nd column
				Assert.Equal(new Rect(0.25f, 0f, 0.25f, 0.5f), spriteRects[2]);     // 9 of 8 sprites wraps to sprite 1
				// The frame is time × 4 rounded down: 0.3 gives 1.2, so frame 1; 0.6 gives 2.4, so
				// frame 2; 2 s gives 8, past the last frame 2.
				var frameRects = (Rect*)system.State.GetParticleData(frameUv, ParticleDataType.Vector4D);
				Assert.Equal(0.25f, frameRects[0].X);   // 0.3 s: frame 1
				Assert.Equal(0.5f, frameRects[1].X);    // 0.6 s: frame 2
				Assert.Equal(0.5f, frameRects[2].X);    // 2 s, not looping: stays on the last frame
				// All three particles go out in a single draw call.
				Assert.Equal(1, gfx.DrawCallCount);
			}
			finally
			{
				system.Dispose();
				App.Graphics = null;
				App.Window = null;
			}
		}

		[Theory]
		[InlineData(ParticleDeleteMode.KeepOrder, new[] { 0f, 3f, 4f, 5f })]
		[InlineData(ParticleDeleteMode.Fast, new[] { 0f, 4f, 5f, 3f })]
		public unsafe void DeletingParticlesKeepsTheOrderOrMovesTheLastParticlesIntoTheGap(ParticleDeleteMode mode, float[] expected)
		{
			var value = ParticleDataID.Allocate("scene test value");
			using (var state = new ParticleSystemState())
			{
				// The state starts empty, so start is 0 and the readback below can index from 0.
				int start = state.AllocParticles(6);
				var data = (float*)state.GetParticleData(value, ParticleDataType.Float);
				for (int i = 0; i < 6; ++i)
					data[start + i] = i;

				state.DeleteMode = mode;
				// Removes the values 1 and 2. KeepOrder shifts the rest down, giving 0, 3, 4, 5.
				// Fast moves the last two, 4 and 5, into the gap and leaves 3 in place, giving 0,
				// 4, 5, 3.
				state.DeleteParticles(1, 2);

				// The pointer is fetched again after the delete instead of reusing the earlier
				// one.
				data = (float*)state.GetParticleData(value, ParticleDataType.Float);
				var left = new float[state.ParticleCount];
				for (int i = 0; i < left.Length; ++i)
					left[i] = data[i];
				Assert.Equal(expected, left);
			}
		}
	}
}
