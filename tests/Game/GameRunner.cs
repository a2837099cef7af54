// Runs the game (ZennoVikApp.Main, as `mono ZennoVik.exe` does) in an application domain of its own, so that the
// engine's statics it sets stay out of the other tests. A test hands in a check: a static method of this assembly
// taking a GameDriver and returning what it saw, which runs in the game's domain beside the game.
#if ZENNOVIK_GAME
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Halfling;
using Halfling.Application;

namespace ZennoVik.Tests
{
	public static class GameRunner
	{
		/// <summary>
		/// Starts the game in a fresh folder (Data/ copied in, the given settings.txt in its config folder), runs
		/// <paramref name="checkType"/>.<paramref name="checkMethod"/>(GameDriver), then tells the game to exit.
		/// Returns the check's result, then "exited" or the game's error.
		/// </summary>
		/// <param name="configFiles">Files to put in the config folder before the start: path there (e.g. "ZennoVik/Saved Games/Test.savedgame") to the file to copy.</param>
		public static string[] Run(string settings, Type checkType, string checkMethod, IDictionary<string, string> configFiles = null)
		{
			string folder = Path.Combine(Path.GetTempPath(), "zennovik-test-" + Guid.NewGuid().ToString("N"));
			CopyDirectory(FindDataFolder(), Path.Combine(folder, "Data"));
			Directory.CreateDirectory(Path.Combine(folder, "config", "ZennoVik"));
			if (configFiles != null)
			{
				foreach (KeyValuePair<string, string> file in configFiles)
				{
					string to = Path.Combine(folder, "config", file.Key);
					Directory.CreateDirectory(Path.GetDirectoryName(to));
					File.Copy(file.Value, to);
				}
			}
			// The version check and bug reports go to this machine (a closed port) unless the test's settings say otherwise.
			settings = settings ?? "";
			if (!settings.Contains("VersionCheckUrl"))
				settings += "\nVersionCheckUrl = \"http://127.0.0.1:9/version.txt\"";
			if (!settings.Contains("ErrorReportUrl"))
				settings += "\nErrorReportUrl = \"http://127.0.0.1:9/error_report.php\"";
			File.WriteAllText(Path.Combine(folder, "config", "ZennoVik", "settings.txt"), settings);
			string oldDirectory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = folder;
			AppDomain domain = AppDomain.CreateDomain("ZennoVik", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			try
			{
				var driver = (GameDriver)domain.CreateInstanceAndUnwrap(typeof(GameDriver).Assembly.FullName, typeof(GameDriver).FullName);
				return driver.Run(Path.Combine(folder, "config"), checkType.AssemblyQualifiedName, checkMethod);
			}
			finally
			{
				// The domain stays loaded: unloading it while the game's last background threads end can crash Mono.
				Environment.CurrentDirectory = oldDirectory;
			}
		}

		private static string FindDataFolder()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null)
			{
				string data = Path.Combine(dir, "build", "ZennoVik", "Data");
				if (File.Exists(Path.Combine(data, "rules.txt")))
					return data;
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			}
			throw new DirectoryNotFoundException("build/ZennoVik/Data not found above " + AppDomain.CurrentDomain.BaseDirectory);
		}

		private static void CopyDirectory(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string sub in Directory.GetDirectories(from))
				CopyDirectory(sub, Path.Combine(to, Path.GetFileName(sub)));
		}
	}

	/// <summary>The game's side of a GameRunner run: starts Main and lets a check wait for states and act on the game's thread.</summary>
	public class GameDriver : MarshalByRefObject
	{
		private Thread _thread;
		private Exception _error;

		public string[] Run(string configFolder, string checkType, string checkMethod)
		{
			// The user's config folder (settings, log) is read once, when the engine's Path type starts: point it here.
			typeof(Halfling.IO.Path).GetProperty("ApplicationData").SetValue(null, (Halfling.IO.AbsolutePath)configFolder);
			_thread = new Thread(() =>
			{
				try
				{
					typeof(ZennoVikApp).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
				}
				catch (Exception ex)
				{
					_error = ex;
				}
			});
			_thread.IsBackground = true;
			_thread.Start();

			string[] seen;
			try
			{
				seen = (string[])Type.GetType(checkType, true).GetMethod(checkMethod).Invoke(null, new object[] { this });
			}
			catch (TargetInvocationException ex)
			{
				// The innermost fault first, so that a failed assertion shows it.
				Exception inner = ex.InnerException.GetBaseException();
				seen = new[] { inner.GetType().Name + ": " + inner.Message + " " + inner.StackTrace, ex.InnerException.ToString() };
			}
			Director director = App.Director;
			if (director != null && _thread.IsAlive)
				director.SynchronizationContext.Post(_ => director.Exit(), null);
			bool exited = _thread.Join(TimeSpan.FromSeconds(30));
			string end = _error != null ? _error.ToString() : exited ? "exited" : "the game kept running after Director.Exit()";
			string[] result = new string[seen.Length + 1];
			seen.CopyTo(result, 0);
			result[seen.Length] = end;
			return result;
		}

		/// <summary>
		/// Waits until the Director's top state is a <typeparamref name="T"/> and has run a frame (null if the game ended or
		/// 60 s passed).
		/// </summary>
		public T WaitForState<T>() where T : class, IAppState
		{
			DateTime deadline = DateTime.UtcNow.AddSeconds(60);
			while (_thread.IsAlive && DateTime.UtcNow < deadline)
			{
				T state = OnGameThread(() => App.Director != null && App.Director.StateCount > 0 ? App.Director.PeekState() as T : null);
				if (state != null)
				{
					WaitFrames(1);
					return state;
				}
				Thread.Sleep(100);
			}
			return null;
		}

		/// <summary>Runs <paramref name="action"/> on the game's thread between frames and returns its result.</summary>
		public TResult OnGameThread<TResult>(Func<TResult> action)
		{
			Director director = App.Director;
			if (director == null || director.SynchronizationContext == null)
				return default(TResult);
			TResult result = default(TResult);
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				director.SynchronizationContext.Post(_ =>
				{
					try { result = action(); }
					catch (Exception ex) { error = ex; }
					done.Set();
				}, null);
				if (!done.Wait(TimeSpan.FromSeconds(30)))
					throw new TimeoutException("the game's thread did not run the action");
			}
			if (error != null)
				throw new InvalidOperationException("failed on the game's thread", error);
			return result;
		}

		/// <summary>Waits until the Director has run <paramref name="count"/> more frames.</summary>
		public void WaitFrames(int count)
		{
			int target = OnGameThread(() => App.Director.FrameCount) + count;
			while (_thread.IsAlive && OnGameThread(() => App.Director.FrameCount) < target)
				Thread.Sleep(20);
		}
	}
}
#endif
