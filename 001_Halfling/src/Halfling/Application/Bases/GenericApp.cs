/*
 * Runs an application's whole lifetime, from setup through the game loop to teardown.
 * ApplicationMain creates the platform, directories, logging, serializers, preferences and window.
 * It then passes a lazily evaluated iterator to the window's game loop. When that iterator is
 * first enumerated it creates the clock, graphics, audio, input, default font, director, random
 * source and script manager, registers serializers, and calls Initialize. It then yields the
 * director's run results. Each service is kept both in a private field and on the static App, and
 * Dispose releases them in a fixed order even when setup or the loop throws.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using Halfling.Timing;
using Halfling.Audio;
using Halfling.Audio.Null;
using Halfling.Platforms;
using Halfling.IO;
using Halfling.Windows;
using Halfling.Gui.Quick;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.Logging;
using Halfling.Network;
using Halfling.Random;
using Halfling.Scripting;
using Halfling.Developer;
using Halfling.Serialization.Generic;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Application.Bases
{
    public abstract partial class GenericApp : AppState, IDisposable
    {
        /// <summary>
        /// Raised after OnExiting, and only when the game loop returns normally; an exception from
        /// setup or the loop skips straight to Dispose.
        /// </summary>
        public event EventHandler<EventArgs> Exiting;

        public void ApplicationMain(string[] args)
        {
            // Checked before the unhandled-exception handler is attached or any global state is
            // touched.
            if (args == null)
                throw new ArgumentNullException("args");

            // Attached before any service exists, so later setup failures also reach the handler.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            CommandLineArgs = args;
            // The starting directory is captured here so RestoreInitWorkingDirectory can return to
            // it if an override changes the current directory.
            InitWorkingDirectory = new AbsolutePath(".");
            App.Platform = (_platform = CreatePlatform());

            try
            {
                // Directories are set up before logging because the default log path is relative,
                // so an override that changes the current directory decides where log.txt is
                // created.
                SetupDirectories();
                SetupLogging();
                Logger.Log(_platform.GetSystemInfo().ToString());

                // Serializers exist before preferences are loaded, so a LoadAppPreferences
                // override can already use them.
                App.BinarySerializer = (_binarySerializer = CreateBinarySerializer());
                App.ObjectTextSerializer = (_objectTextSerializer = CreateObjectTextSerializer());
                App.ObjectsBitsSerializer = (_objectBitsSerializer = CreateObjectBitsSerializer());

                App.Preferences = (_preferences = LoadAppPreferences());
                OnPreferencesLoaded();

                // The window is created after preferences, so the window getter overrides and
                // OnPreferencesLoaded can read App.Preferences.
                App.Window = (_window = CreateWindow());
                // No code in ApplicationMainIterator runs on this line; an iterator body executes
                // only as it is enumerated, so the rest of the setup happens inside the window's
                // loop.
                _window.RunGameLoop(args, ApplicationMainIterator());
                Logger.Log("Main game loop ended. Exiting app...");
                OnExiting();
                Exiting?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                // Runs on both normal and exceptional exit; the _disposed flag makes the later
                // call harmless when OnUnhandledException has already disposed.
                Dispose();
            }
        }

        protected virtual void SetupDirectories()
        {
            // void (optional override)
        }

        protected virtual void SetupLogging()
        {
            // The returned writer is kept so Dispose can unregister and close it last.
            _logFile = Logger.SetupLogOutputFile(GetLogFilePath());
            Logger.SetupInterceptConsoleIO();
            Logger.Log("Logging successful initialized.");
            Logger.Log(string.Format("Local: {0}", CultureInfo.CurrentCulture));
            Logger.Log(string.Format("Language: {0}", CultureInfo.CurrentUICulture));
        }

        protected virtual string GetLogFilePath()
        {
            return "log.txt";
        }

        protected virtual BinarySerializer CreateBinarySerializer()
        {
            return new BinarySerializer();
        }

        protected virtual ObjectTextSerializer CreateObjectTextSerializer()
        {
            return new ObjectTextSerializer();
        }

        protected virtual ObjectBitsSerializer CreateObjectBitsSerializer()
        {
            return new ObjectBitsSerializer();
        }

        protected virtual AppPreferences LoadAppPreferences()
        {
            // The default leaves App.Preferences null; derived classes return their own
            // preferences.
            return null;
        }

        protected virtual void OnPreferencesLoaded()
        {
            // Implement in derived classes (optional override)
        }

        protected IEnumerable<ApplicationMainIterationResult> ApplicationMainIterator()
        {
            // Graphics and input are created from _window, which ApplicationMain has already
            // created before this iterator is enumerated.
            App.Clock = (_clock = CreateClock());
            App.Graphics = (_graphics = CreateGraphicsManager());

            if (_graphics != null)
            {
                // The font deserializer needs a graphics manager, so it is registered only when
                // one exists.
                _objectTextSerializer?.RegisterCustomDeserializer(new DynamicFontDeserializer(_graphics));
            }

            App.Audio = (_audio = CreateAudioManager());
            App.Input = (_input = CreateInputManager());

            // CreateAudioManager returns null when the platform fails, and a null-object manager
            // is substituted so the sound registration and other code can use _audio without
            // checks.
            if (_audio == null)
            {
                App.Audio = _audio = new NullAudioManager();
            }

            if (_objectTextSerializer != null)
            {
                // Cursor registration has no null check, so this step relies on _window having
                // been created.
                _objectTextSerializer.RegisterCustomSerializer(_window.Cursors);
                _objectTextSerializer.RegisterCustomDeserializer(_window.Cursors);

                if (_graphics != null)
                {
                    _objectTextSerializer.RegisterCustomSerializer(_graphics.Textures);
                    _objectTextSerializer.RegisterCustomDeserializer(_graphics.Textures);

                    _objectTextSerializer.RegisterCustomSerializer(_graphics.Shaders);
                    _objectTextSerializer.RegisterCustomDeserializer(_graphics.Shaders);
                }
                
                // _audio cannot be null at this point because of the substitution above.
                _objectTextSerializer.RegisterCustomSerializer(_audio.Sounds);
                _objectTextSerializer.RegisterCustomDeserializer(_audio.Sounds);
            }
            
            // The default font is built from _graphics, so it has to come after the graphics
            // manager.
            DynamicFont.Default = (_defaultFont = CreateDefaultFont());
            App.Director = (_director = CreateDirector());
            // The director must exist before its default cursor can be set, and the cursor comes
            // from the window's cursor collection.
            _director.DefaultCursor = CreateDefaultCursor();
            App.Rand = (_rand = CreateRand());
            App.Scripts = (_scripts = CreateScriptManager());
            
            if (_scripts != null)
            {
                // The casts pick which RegisterCustomDeserializer overload is called, so the
                // script manager is registered once as each kind of deserializer.
                _objectTextSerializer?.RegisterCustomDeserializer((IObjectTextDeserializer)_scripts);
                _objectTextSerializer?.RegisterCustomDeserializer((IGenericDeserializer)_scripts);
            }
            
            // This hook runs after all built-in registrations and before Initialize, so Initialize
            // can already deserialize custom types.
            RegisterCustomSerializersAndDeserializers();
            Initialize();

            if (ShouldCreateDeveloperTools())
            {
                App.Dev = _dev = CreateDeveloperTools();
                
                if (_dev != null)
                {
                    // Developer tools are pushed as a dev state with immediate mode before the
                    // main loop starts.
                    _director.PushDevState(_dev, PopTaskMode.Immediate);
                }
            }

            Logger.Log("Starting main game loop...");

            // Each iteration checks for an exception stashed by a worker thread, so it is handled
            // on the main thread before the next result is yielded.
            foreach (var iteratorResult in GetRunIterator())
            {
                if (_unhandledException != null)
                {
                    OnUnhandledException(_unhandledException);
                }

                yield return iteratorResult;
            }
        }

        protected virtual void Initialize()
        {
            // Implement in derived class (optional override)
        }

        protected virtual void OnExiting()
        {
            // Implement in derived class (optional override)
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed guard turns repeated calls into no-ops. The order matters: the font is
        /// released before the graphics it was built on, and graphics and input before the window
        /// they were created from. The platform goes after the services it created, and the log
        /// file comes last so every earlier "Disposed" message still reaches it. Each field is set
        /// to null after release, so the crash path and the later finally call do not release
        /// anything twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_defaultFont != null)
                    {
                        _defaultFont.Dispose();
                        _defaultFont = null;
                        Logger.Log("Disposed default font.");
                    }
                    
                    if (_audio != null)
                    {
                        _audio.Dispose();
                        _audio = null;
                        Logger.Log("Disposed audio manager.");
                    }
                    
                    if (_clock != null)
                    {
                        _clock.Dispose();
                        _clock = null;
                        Logger.Log("Disposed clock.");
                    }

                    if (_input != null)
                    {
                        _input.Dispose();
                        _input = null;
                        Logger.Log("Disposed input manager.");
                    }
                    
                    if (_graphics != null)
                    {
                        _graphics.Dispose();
                        _graphics = null;
                        Logger.Log("Disposed graphics manager.");
                    }

                    if (_window != null)
                    {
                        // The window is closed rather than disposed.
                        _window.Close();
                        _window = null;
                        Logger.Log("Disposed window.");
                    }
                    
                    if (_platform != null)
                    {
                        _platform.Dispose();
                        _platform = null;
                        Logger.Log("Disposed platform interface.");
                    }

                    if (_logFile != null)
                    {
                        Logger.Log("Closing log output file...");
                        // The writer is unregistered before it is closed, so later Logger calls do
                        // not write to a closed stream.
                        Logger.UnregisterLogOutputWriter(_logFile);
                        _logFile.Close();
                        _logFile = null;
                    }
                }

                _disposed = true;
            }
        }

        protected void RestoreInitWorkingDirectory()
        {
            // InitWorkingDirectory is converted to the string form SetCurrentDirectory expects by
            // going through Halfling.IO.Path.
            System.IO.Directory.SetCurrentDirectory((string)(Halfling.IO.Path)InitWorkingDirectory);
        }

        protected virtual IEnumerable<ApplicationMainIterationResult> GetRunIterator()
        {
            // The director runs its state stack starting from GetInitState, which by default is
            // this application itself.
            return _director.GetRunIterator(GetInitState());
        }

        protected virtual IAppState GetInitState()
        {
            return this;
        }

        protected virtual bool ShouldCreateDeveloperTools()
        {
            return false;
        }

        protected virtual DeveloperTools CreateDeveloperTools()
        {
            var dev = new DeveloperTools();
            // The callback builds the "App" menu from the current state of the fields each time it
            // runs, so devices that were never created or are already released are left out.
            dev.AddDebugMenus((QuickGui gui) =>
            {
                using (var appMenu = gui.MenuCategory("App"))
                {
                    // Debug Mode
                    using (var debugModeMenu = gui.MenuSubCategory("Debug Mode"))
                    {
                        // The mode is read once before the loop, so each radio item is compared
                        // with the same value. Choosing the already-active mode does not reassign
                        // it.
                        var dbgMode = _director.DebugMode;
                        foreach (DebugMode d in Enum.GetValues(typeof(DebugMode)))
                        {
                            if (gui.MenuToggleItem(Halfling.Gui.ToggleButton.Style.Radio, d.ToString(), d == dbgMode))
                            {
                                if (d != dbgMode)
                                    _director.DebugMode = d;
                            }
                        }
                    }
                    
                    // Devices
                    using (var devicesMenu = gui.MenuSubCategory("Devices"))
                    {
                        // Short-circuit evaluation means MenuItem is not even called for a null
                        // service, so no entry is drawn for it.
                        if (_window != null && gui.MenuItem("Window"))
                        {
                            dev.OpenEditorWindow(_window);
                        }

                        if (_graphics != null && gui.MenuItem("Graphics"))
                        {
                            dev.OpenEditorWindow(_graphics);
                        }

                        if (_audio != null && gui.MenuItem("Audio"))
                        {
                            dev.OpenEditorWindow(_audio);
                        }

                        if (_input != null && gui.MenuItem("Input"))
                        {
                            dev.OpenEditorWindow(_input);
                        }

                        if (_clock != null && gui.MenuItem("Clock"))
                        {
                            dev.OpenEditorWindow(_clock);
                        }

                        if (_defaultFont != null && gui.MenuItem("Default Font"))
                        {
                            dev.OpenEditorWindow(_defaultFont);
                        }

                        if (_director != null && gui.MenuItem("Director"))
                        {
                            dev.OpenEditorWindow(_director);
                        }
                    }

                    using (var gcMenu = gui.MenuSubCategory("GC"))
                    {
                        // The upper bound is inclusive; with GC.MaxGeneration equal to 2 this
                        // produces "Collect Gen-0", "Collect Gen-1" and "Collect Gen-2".
                        for (int i = 0; i <= GC.MaxGeneration; i++)
                        {
                            if (gui.MenuItem(string.Format("Collect Gen-{0}", i)))
                            {
                                GC.Collect(i);
                            }
                        }
                    }
                    
                    if (gui.MenuItem("Profiler"))
                    {
                        dev.ShowProfilerWindow();
                    }
                    gui.MenuSeparator();
                    if (gui.MenuItem("Exit"))
                    {
                        // Exit goes through the director rather than ending the process, so the
                        // game loop finishes and ApplicationMain can run its exit steps and
                        // Dispose.
                        _director.Exit();
                    }
                }
            });
            // Exposes this application instance to the developer shell under the variable name
            // "genapp".
            dev.OnRegisterShellVariables += (dev2) =>
            {
                dev2.SetScriptVariable("genapp", this);
            };
            return dev;
        }

        /// <summary>
        /// Handles exceptions from the runtime's unhandled-exception event. On the main thread, or
        /// before a director exists, the exception is handled at once. On a worker thread only the
        /// first exception is stored; later ones are dropped. The worker then blocks by joining the
        /// main thread, which picks up the stored exception in the iterator loop.
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                // Before setup has created the director, no main thread is known, so any thread is
                // treated as the main thread.
                if (_director == null || Thread.CurrentThread == _director.MainThread)
                {
                    // Main thread
                    OnUnhandledException(ex);
                }
                else
                {
                    // Worker thread
                    if (_unhandledException == null)
                    {
                        _unhandledException = ex;
                    }

                    _director.MainThread.Join();
                }
            }
        }

        protected virtual void OnUnhandledException(Exception ex)
        {
            // Refresh discards the Process object's cached values, so the logged private memory
            // size reflects the moment of the crash.
            using (var proc = Process.GetCurrentProcess())
            {
                proc.Refresh();
                Logger.Log(string.Format("Memory usage at time of crash: {0:n0}", proc.PrivateMemorySize64));
            }
            
            Logger.LogError(ex.ToString());
            _platform.LogPlatformSpecificExceptionInfo(ex);
            // The derived hook runs after all standard logging and before the director is told to
            // exit and services are released.
            OnUnhandledExceptionLogged(ex);

            _director?.Exit();
            try
            {
                // Clean up everything
                var platform = _platform;
                Dispose();

                // Display native dialog
                platform.ShowError(ex);
            }
            catch
            {
                // Double panic (failed to handle the exception from the first)
            }
        }

        protected virtual void OnUnhandledExceptionLogged(Exception ex)
        {
            // Void (optional override)
        }

        protected virtual Platform CreatePlatform()
        {
            // The platform implementation is chosen from the detected current operating system.
            var platform = Platform.Create(OSDetector.CurrentOS);
            return platform;
        }

        protected virtual Window CreateWindow()
        {
            // Each window setting comes from its own overridable getter, so a derived class can
            // change one setting without rebuilding the whole call.
            var window = _platform.CreateWindow(
                GetWindowMode(),
                GetWindowWindowedLocation(),
                GetWindowWindowedSize(),
                GetWindowFullScreenMode(),
                GetWindowMaximized(),
                GetWindowVSync(),
                GetWindowAntialiasMode(),
                GetWindowAdapterIndex(),
                GetWindowMonitorIndex(),
                GetWindowCaption(),
                GetWindowIconFilePath(),
                GetWindowIgnoreDisplayDpi()
            );

            // FpsLimit is set after creation because it is not one of the CreateWindow parameters;
            // the default getter returns 0.
            window.FpsLimit = GetWindowFpsLimit();

            Logger.Log("Created window.");
            return window;
        }

        protected virtual string GetWindowCaption()
        {
            // For a derived class named MyGame this gives "Halfling MyGame Application".
            return string.Format("Halfling {0} Application", GetType().Name);
        }

        protected virtual IntVector2D GetWindowWindowedLocation()
        {
            return new IntVector2D(0, 0);
        }

        protected virtual IntVector2D GetWindowWindowedSize()
        {
            // Unless overridden, the windowed size defaults to 800 by 600 at location 0,0.
            return new IntVector2D(800, 600);
        }

        protected virtual bool GetWindowMaximized()
        {
            return false;
        }

        protected virtual string GetWindowIconFilePath()
        {
            return null;
        }

        protected virtual bool GetWindowIgnoreDisplayDpi()
        {
            return false;
        }

        protected virtual GraphicsManager CreateGraphicsManager()
        {
            var graphics = _platform.CreateGraphicsManager(_window);
            Logger.Log("Created graphics manager.");
            return graphics;
        }

        protected virtual WindowMode GetWindowMode()
        {
            return WindowMode.ResizableWindow;
        }

        protected virtual ScreenMode GetWindowFullScreenMode()
        {
            return ScreenMode.Default;
        }

        protected virtual VSyncMode GetWindowVSync()
        {
            return VSyncMode.Off;
        }
        
        protected virtual AntialiasMode GetWindowAntialiasMode()
        {
            return AntialiasMode.None;
        }

        protected virtual int GetWindowAdapterIndex()
        {
            return 0;
        }

        protected virtual int GetWindowMonitorIndex()
        {
            return 0;
        }

        protected virtual float GetWindowFpsLimit()
        {
            return 0f;
        }

        protected virtual AudioManager CreateAudioManager()
        {
            // Audio creation failures are caught and logged rather than ending startup; the null
            // return makes the caller use a null audio manager.
            try
            {
                var audio = _platform.CreateAudioManager();
                Logger.Log("Created audio manager.");
                return audio;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error creating AudioManager: " + ex);
                return null;
            }
        }

        protected virtual InputManager CreateInputManager()
        {
            var input = _platform.CreateInputManager(_window);
            Logger.Log("Created input manager.");
            return input;
        }

        protected virtual HighResClock CreateClock()
        {
            var clock = new HighResClock();
            Logger.Log("Created clock.");
            return clock;
        }

        protected virtual NetworkMessenger CreateNetworkMessenger()
        {
            var networkMessenger = new NetworkMessenger();
            Logger.Log("Created network messenger.");
            return networkMessenger;
        }

        protected virtual Cursor CreateDefaultCursor()
        {
            // This uses the window's cursor collection, so it works only while _window is set.
            return _window.Cursors.GetOSCursor(OSCursor.Arrow);
        }

        protected virtual DynamicFont CreateDefaultFont()
        {
            var fontFamily = FontFamily.GenericSansSerif;
            // The font is built on _graphics, so this must run after the graphics manager is
            // created.
            var font = new DynamicFont(fontFamily, leaveFamilyUndisposed: false, _graphics);
            Logger.Log("Created default font.");
            return font;
        }

        protected virtual Director CreateDirector()
        {
            // The director's loop order, debug mode and auto-pause each come from an overridable
            // getter; the defaults are InputUpdateDrawPresent, FpsInCorner and no auto-pause.
            return new Director {
                GameLoopOrder = GetDirectorGameLoopOrder(),
                DebugMode = GetDirectorDebugMode(),
                AutoPause = GetDirectorAutoPause()
            };
        }

        protected virtual GameLoopOrder GetDirectorGameLoopOrder()
        {
            return GameLoopOrder.InputUpdateDrawPresent;
        }

        protected virtual DebugMode GetDirectorDebugMode()
        {
            return DebugMode.FpsInCorner;
        }

        protected virtual bool GetDirectorAutoPause()
        {
            return false;
        }

        protected virtual Rand CreateRand()
        {
            // Unless overridden, the random source is a FastRand.
            return new FastRand();
        }

        protected virtual ScriptManager CreateScriptManager()
        {
            return new ScriptManager();
        }

        protected virtual void RegisterCustomSerializersAndDeserializers()
        {
            // Void (optional override)
        }
    }
}
