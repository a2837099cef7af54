// Tests of the application layer (Halfling.Application, Halfling.Timing, Halfling.Platforms) run headless.
// They compile when the test project defines HALFLING_APPLICATION, which it should do once GenericApp, Director,
// the clocks and HeadlessPlatform are in the HalflingCore build.
#if HALFLING_APPLICATION
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.Audio;
using Halfling.Audio.Null;
using Halfling.Geometry;
using Halfling.Graphics.Null;
using Halfling.Logging;
using Halfling.Platforms;
using Halfling.Timing;
using Halfling.Windows;
using Halfling.Windows.Null;
using Xunit;

namespace Halfling.Tests.Application
{
	/// <summary>
	/// A game as the game builds one: a <see cref="GenericAppWithSettings"/> whose settings and log are files, which is
	/// its own first state and exits after a few frames.
	/// </summary>
	internal sealed class HeadlessTestApp : GenericAppWithSettings
	{
		private readonly string _folder;
		private readonly int _framesToRun;
		private readonly IntVector2D? _resizeTo;

		public int FramesUpdated { get; private set; }
		public bool ExitedEvent { get; private set; }
		public Type PlatformType { get; private set; }
		public Type GraphicsType { get; private set; }
		public IntVector2D WindowedSizeAtStart { get; private set; }

		public HeadlessTestApp(string folder, int framesToRun, IntVector2D? resizeTo = null)
		{
			_folder = folder;
			_framesToRun = framesToRun;
			_resizeTo = resizeTo;
			Exiting += (s, e) => ExitedEvent = true;
		}

		protected override string GetLogFilePath() => System.IO.Path.Combine(_folder, "log.txt");

		protected override string GetSettingsFilePath() => System.IO.Path.Combine(_folder, "Settings.txt");

		protected override void Initialize()
		{
			PlatformType = App.Platform.GetType();
			GraphicsType = App.Graphics.GetType();
			WindowedSizeAtStart = App.Window.WindowedSize;
		}

		protected override void Update(StateMethodInvoker updateParent)
		{
			FramesUpdated++;
			if (FramesUpdated == 1 && _resizeTo != null)
				App.Window.WindowedSize = _resizeTo.Value;
			if (FramesUpdated == _framesToRun)
				App.Director.Exit();
		}
	}

	/// <summary>
	/// A state that records the calls the director makes on it.
	/// </summary>
	internal class RecordingState : AppState
	{
		private readonly string _name;
		private readonly List<string> _log;

		public bool Limbo { get; set; }
		public Action OnUpdate { get; set; }

		public RecordingState(string name, List<string> log)
		{
			_name = name;
			_log = log;
		}

		protected override void Pushed() => _log.Add(_name + ".Pushed");
		protected override void Popped() => _log.Add(_name + ".Popped");
		protected override void PushedDelayed() => _log.Add(_name + ".PushedDelayed");
		protected override void PoppedDelayed() => _log.Add(_name + ".PoppedDelayed");
		protected override void ActivatedDelayed() => _log.Add(_name + ".ActivatedDelayed");
		protected override void DeactivatedDelayed() => _log.Add(_name + ".DeactivatedDelayed");
		protected override bool KeepInLimbo() => Limbo;

		protected override void Update(StateMethodInvoker updateParent)
		{
			_log.Add(_name + ".Update");
			OnUpdate?.Invoke();
			updateParent();
		}

		public override string ToString() => _name;
	}

	/// <summary>
	/// A clock that advances by a fixed step at each poll.
	/// </summary>
	internal sealed class SteppingClock : Clock
	{
		private Time _time;
		private Time _delta;

		public Time Step { get; set; }
		public override Time Time { get => _time; set => _time = value; }
		public override Time DeltaTime => _delta;
		public override string GetDebugText() => "SteppingClock";

		protected override void DoPoll()
		{
			_delta = Step;
			_time += Step;
		}
	}

	public class ApplicationTests : IDisposable
	{
		private readonly string _folder;

		public ApplicationTests()
		{
			_folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "halfling-app-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			try { Directory.Delete(_folder, true); } catch (IOException) { }
		}

		private static void RunApp(HeadlessTestApp app)
		{
			try
			{
				app.ApplicationMain(new string[0]);
			}
			finally
			{
				// ApplicationMain hands the console to the log; give it back so that the next run can take it again.
				try { Logger.CancelConsoleInterception(); } catch (InvalidOperationException) { }
			}
		}

		#region Whole application

		[Fact]
		public void ApplicationMainRunsHeadlessUntilExitAndKeepsSettings()
		{
			var first = new HeadlessTestApp(_folder, 5, new IntVector2D(640, 480));
			RunApp(first);

			Assert.Equal(5, first.FramesUpdated);
			Assert.True(first.ExitedEvent);
			Assert.Equal(typeof(HeadlessPlatform), first.PlatformType);
			Assert.Equal(typeof(NullGraphicsManager), first.GraphicsType);
			Assert.Equal(new IntVector2D(800, 600), first.WindowedSizeAtStart);

			string log = File.ReadAllText(System.IO.Path.Combine(_folder, "log.txt"));
			Assert.Contains("Starting main game loop...", log);
			Assert.Contains("Director received exit call.", log);
			Assert.Contains("Saved app settings.", log);
			Assert.True(File.Exists(System.IO.Path.Combine(_folder, "Settings.txt")));

			// The next start reads the window size the first run left.
			var second = new HeadlessTestApp(_folder, 2);
			RunApp(second);

			Assert.Equal(new IntVector2D(640, 480), second.WindowedSizeAtStart);
			Assert.Equal(2, second.FramesUpdated);
		}

		#endregion

		#region Director

		private static Director NewDirector()
		{
			// The director polls whatever singletons are set; a test director runs with none but a window.
			App.Clock = null;
			App.Audio = null;
			App.Input = null;
			App.Graphics = null;
			App.Window = new NullWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(320, 200), ScreenMode.Default,
				false, VSyncMode.Off, AntialiasMode.None, 0, 0, "test");
			return new Director();
		}

		[Fact]
		public void DirectorDelaysActivationToTheEndOfTheFrameAndUpdatesOnlyThroughTheTopState()
		{
			var log = new List<string>();
			var director = NewDirector();
			var bottom = new RecordingState("A", log);
			var top = new RecordingState("B", log);
			int frames = 0;
			bottom.OnUpdate = () =>
			{
				if (frames == 0)
					director.PushState(top);
			};
			top.OnUpdate = () =>
			{
				if (frames == 1)
					director.Exit();
			};

			foreach (var _ in director.GetRunIterator(bottom))
				frames++;

			Assert.Equal(new[]
			{
				"A.Pushed", "A.PushedDelayed", "A.ActivatedDelayed",
				"A.Update", "B.Pushed", "A.DeactivatedDelayed", "B.PushedDelayed", "B.ActivatedDelayed",
				"B.Update", "A.Update",
				"B.Popped", "A.Popped", "B.DeactivatedDelayed", "B.PoppedDelayed", "A.PoppedDelayed",
			}, log);
		}

		[Fact]
		public void DirectorKeepsAPoppedStateInLimboUntilItLetsGo()
		{
			var log = new List<string>();
			var director = NewDirector();
			var bottom = new RecordingState("A", log);
			var fading = new RecordingState("B", log) { Limbo = true };
			director.SetState(bottom);
			Task fadingDone = director.PushState(fading, PopTaskMode.AfterLimbo);

			int frames = 0;
			fading.OnUpdate = () =>
			{
				if (frames == 0)
					director.PopState(fading);
				else if (frames == 2)
					fading.Limbo = false;
			};

			using (var run = director.GetRunIterator().GetEnumerator())
			{
				for (frames = 0; frames < 4; frames++)
				{
					Assert.True(run.MoveNext());
					if (frames == 1)
						Assert.False(fadingDone.IsCompleted);
				}
				director.Exit();
				while (run.MoveNext()) { }
			}

			// B was updated in frame 0 (on the stack), then in frames 1 and 2 from limbo, and not after it let go.
			Assert.Equal(3, log.FindAll(s => s == "B.Update").Count);
			Assert.Equal(4, log.FindAll(s => s == "A.Update").Count);
			Assert.True(fadingDone.IsCompleted);
			Assert.Equal(1, log.FindAll(s => s == "B.PoppedDelayed").Count);
		}

		[Fact]
		public void DirectorCompletesThePopTaskOfAStatePoppedBeforeItsFirstFrame()
		{
			var log = new List<string>();
			var director = NewDirector();
			director.SetState(new RecordingState("A", log));
			Task briefDone = director.PushState(new RecordingState("B", log), PopTaskMode.EndOfFrame);
			director.PopState();

			using (var run = director.GetRunIterator().GetEnumerator())
			{
				Assert.True(run.MoveNext());
				director.Exit();
				while (run.MoveNext()) { }
			}

			Assert.True(briefDone.IsCompleted);
		}

		[Fact]
		public void DirectorRefusesToPopAStateThatIsNotOnTopOrToRunWithoutStates()
		{
			var log = new List<string>();
			var director = NewDirector();
			var a = new RecordingState("A", log);
			var b = new RecordingState("B", log);
			director.SetState(a);
			director.PushState(b);

			Assert.Throws<InvalidOperationException>(() => director.PopState(a));
			Assert.False(director.TryPopState(a));
			Assert.True(director.TryPopState(b));
			Assert.Same(a, director.PeekState());

			director.ClearStates();
			Assert.Throws<InvalidOperationException>(() => director.GetRunIterator().GetEnumerator().MoveNext());
			// PushState checks its argument before it returns its pop task.
			Action pushNull = () => director.PushState(null);
			Assert.Throws<ArgumentNullException>(pushNull);
		}

		#endregion

		#region Clocks

		[Fact]
		public async Task ClockCompletesWaitsWhenItsTimeComesAndCancelsThemWhenDisposed()
		{
			var clock = new SteppingClock { Step = 0.25 };
			Task soon = clock.UntilElapsed(0.5);
			Task later = clock.UntilTime(10.0);

			clock.Poll();
			Assert.False(soon.IsCompleted);
			clock.Poll();
			Assert.True(soon.IsCompleted);
			Assert.Equal(0.5, (double)clock.Time, 6);
			Assert.True(clock.UntilTime(0.1).IsCompleted);

			clock.Dispose();
			await Assert.ThrowsAnyAsync<TaskCanceledException>(() => later);
		}

		[Fact]
		public void ScaledClockScalesPausesAndClampsTheInternalClock()
		{
			var inner = new SteppingClock { Step = 0.1 };
			var scaled = new ScaledClock(inner, true) { ScaleFactor = 2f };

			scaled.Poll();
			Assert.Equal(0.2, (double)scaled.DeltaTime, 5);

			scaled.Paused = true;
			scaled.Poll();
			Assert.Equal(0.0, (double)scaled.DeltaTime, 5);

			scaled.Paused = false;
			scaled.MaxDeltaTime = 0.05;
			scaled.Poll();
			Assert.Equal(0.05, (double)scaled.DeltaTime, 5);
			Assert.Equal(0.25, (double)scaled.Time, 5);
			Assert.Equal(0.3, (double)inner.Time, 5);
		}

		[Fact]
		public void HighResClockClampsLongPauses()
		{
			using (var clock = new HighResClock { MaxDeltaTime = 0.001 })
			{
				System.Threading.Thread.Sleep(20);
				clock.Poll();
				Assert.Equal(0.001, (double)clock.DeltaTime, 6);
				Assert.True((double)clock.RealDeltaTime >= 0.015);
			}
		}

		#endregion

		#region Headless audio

		[Fact]
		public void HeadlessAudioListsAReusedInstanceOnceAndFiresItsCallbacksAcrossALoop()
		{
			var audio = new NullAudioManager();
			Sound sound = audio.Sounds.Load(Path.Combine(Path.GetDirectoryName(typeof(HeadlessTestApp).Assembly.Location), "..", "..", "..", "build", "ZennoVik", "Data", "silence.wav")); // 0.1 s long

			// A sound stopped and another played in the same frame share one pooled instance.
			audio.Play(sound, null).Stop();
			SoundInstance looped = audio.Play(sound, null, loop: true);
			var listed = new List<SoundInstance>();
			audio.GetAllSoundInstances(listed);
			Assert.Single(listed);

			bool fired = false;
			looped.Position = (Time)0.05f;
			looped.AddPositionCallback((Time)0.08f, (s, e) => fired = true);
			System.Threading.Thread.Sleep(100);
			audio.HandleEvents();
			Assert.True(fired);
		}

		#endregion

		#region Platform

		[Fact]
		public void PlatformOutsideWindowsIsHeadlessOverThePortablePlatform()
		{
			Halfling.Platforms.Platform platform = Halfling.Platforms.Platform.Create(OSPlatform.Linux);

			Assert.IsType<HeadlessPlatform>(platform);
			Window window = platform.CreateWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(640, 360));
			Assert.IsType<NullWindow>(window);
			Assert.Equal(new IntVector2D(640, 360), window.Size);
			Assert.True(platform.TryGetSpecialFolder(SpecialFolder.Temporary, out var temp));
			Assert.True(Directory.Exists((string)(Halfling.IO.Path)temp));
			Assert.Equal(platform.MachineID, Halfling.Platforms.Platform.Create(OSPlatform.Linux).MachineID);
			Assert.NotEqual(MachineID.Zero, platform.MachineID);

			Assert.Throws<NotSupportedException>(() => new PortablePlatform().CreateWindow());
		}

		#endregion
	}
}
#endif
