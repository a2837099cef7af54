using System.Collections.Generic;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Particles;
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
			var system = new ParticleSystem(null, systemDef);
			var emitterDef = new ParticleEmitterDef { EmitPerSecond = 8f };
			var component = new EmitterComponent(new ParticleEmitter(emitterDef, system), system, 0.25f);

			var root = new SceneRoot("particles", 1f / 60f);
			var node = new Node("effect");
			root.Children.Add(node);
			node.Components.Add(component);

			App.Clock = null;
			App.Audio = null;
			App.Input = null;
			App.Graphics = null;
			App.Window = new NullWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(320, 200), ScreenMode.Default,
				false, VSyncMode.Off, AntialiasMode.None, 0, 0, "particle test");
			try
			{
				var director = new Director();
				foreach (var _ in director.GetRunIterator(new SceneState(root, director, 5)))
				{
				}
			}
			finally
			{
				App.Window = null;
				system.Dispose();
			}

			Assert.Equal(new[] { 2, 4, 4, 4, 4 }, component.CountAfterUpdate);
		}

		[Theory]
		[InlineData(ParticleDeleteMode.KeepOrder, new[] { 0f, 3f, 4f, 5f })]
		[InlineData(ParticleDeleteMode.Fast, new[] { 0f, 4f, 5f, 3f })]
		public unsafe void DeletingParticlesKeepsTheOrderOrMovesTheLastParticlesIntoTheGap(ParticleDeleteMode mode, float[] expected)
		{
			var value = ParticleDataID.Allocate("scene test value");
			using (var state = new ParticleSystemState())
			{
				int start = state.AllocParticles(6);
				var data = (float*)state.GetParticleData(value, ParticleDataType.Float);
				for (int i = 0; i < 6; ++i)
					data[start + i] = i;

				state.DeleteMode = mode;
				state.DeleteParticles(1, 2);

				data = (float*)state.GetParticleData(value, ParticleDataType.Float);
				var left = new float[state.ParticleCount];
				for (int i = 0; i < left.Length; ++i)
					left[i] = data[i];
				Assert.Equal(expected, left);
			}
		}
	}
}
