using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Threading;
using Halfling.Audio;
using Halfling.Audio.Null;
using Halfling.Developer;
using Halfling.Factories;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.Widgets;
using Halfling.Gui.Widgets;
using Halfling.Input;
using Halfling.Input.Null;
using Halfling.IO;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Logging;
using Halfling.Network;
using Halfling.Platform;
using Halfling.Random;
using Halfling.Scripting;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using Halfling.Windows;
using HalflingCore.Properties;
using Path = Halfling.IO.Path;

namespace Halfling.Application.Bases
{
    /// <summary>
    /// Represents a state of a generic application.
    /// </summary>
    public abstract partial class GenericApp : AppState, IAppComponents, IDisposable
    {
        /// <summary>
        /// Called when this game exiting.
        /// </summary>
        public event EventHandler<EventArgs> Exiting;

        /// <summary>
        /// The equivalent point to the Main method.
        /// </summary>
        /// <param name="args">Application arguments.</param>
        public void ApplicationMain(string[] args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            CommandLineArgs = args;
            InitWorkingDirectory = new AbsolutePath(".");

            // Start logging before anything else because we want to be able to catch exceptions as soon as possible.
            SetupLogging();

            // Create load and save managers.
            _genericSerializer = CreateGenericSerializer();
            App.BinarySerializer = _binarySerializer = CreateBinarySerializer(_genericSerializer);
            App.ObjectTextSerializer = _objectTextSerializer = CreateObjectTextSerializer(_genericSerializer);

            // Load preferences from file.
            App.Preferences = _preferences = LoadAppPreferences();
            OnPreferencesLoaded();

            // Create platform-specific device factory.
            DeviceFactory = CreateDeviceFactory();
            App.Window = _window = CreateWindow();

            _window.ApplicationMain(args, ApplicationMainIterator());

            Logger.Log("Main game loop ended. Exiting app...");

            OnExiting();
            Exiting?.Invoke(this, EventArgs.Empty);

            Dispose();
        }

        /// <summary>
        /// Create a path string for this application's log file.
        /// </summary>
        /// <returns>Log file file path, or "" to not write a log file.</returns>
        protected virtual string GetLogFilePath()
        {
            return "log.txt";
        }

        /// <summary>
        /// Called at app startup to create the generic serializer.
        /// </summary>
        /// <returns>Generic serializer.</returns>
        protected virtual GenericSerializer CreateGenericSerializer()
        {
            return new GenericSerializer();
        }

        /// <summary>
        /// Called at app startup to create the binary serializer.
        /// </summary>
        /// <param name="genericSerializer">Generic serializer.</param>
        /// <returns>Binary serializer.</returns>
        protected virtual BinarySerializer CreateBinarySerializer(GenericSerializer genericSerializer)
        {
            return new BinarySerializer(genericSerializer);
        }

        /// <summary>
        /// Called at app startup to create the object text serializer.
        /// </summary>
        /// <param name="genericSerializer">Generic serializer.</param>
        /// <returns>Object text serializer.</returns>
        protected virtual ObjectTextSerializer CreateObjectTextSerializer(GenericSerializer genericSerializer)
        {
            return new ObjectTextSerializer(genericSerializer);
        }

        /// <summary>
        /// Called at app startup to load preferences. Defaults to null. Return null to not use preferences saving.
        /// </summary>
        /// <returns>Preferences object.</returns>
        protected virtual AppPreferences LoadAppPreferences()
        {
            return null;
        }

        /// <summary>
        /// Called after preferences are loaded.
        /// </summary>
        protected virtual void OnPreferencesLoaded()
        {
        }

        /// <summary>
        /// Called by <see cref="ApplicationMain"/> to begin the main application loop.
        /// </summary>
        /// <returns>Iterator.</returns>
        protected IEnumerable<ApplicationMainIterationResult> ApplicationMainIterator()
        {
            App.Clock = _clock = CreateClock();

            // Application initialization and startup.
            App.Graphics = _graphics = CreateGraphicsManager();
            if (_graphics != null)
            {
                _objectTextSerializer?.RegisterCustomDeserializer(new DynamicFontDeserializer(_graphics));
            }
            OptimizeCustomPrimitives();

            // Audio.
            App.Audio = _audio = CreateAudioManager();

            // Input.
            App.Keyboard = _keyboard = CreateKeyboard();
            App.Mouse = _mouse = CreateMouse();
            if (_audio == null) App.Audio = _audio = new NullAudioManager();
            if (_mouse == null) App.Mouse = _mouse = new NullMouse();
            if (_keyboard == null) App.Keyboard = _keyboard = new NullKeyboard();

            // Resources and factories.
            App.CursorFactory = _cursorFactory = CreateCursorFactory();
            if (_cursorFactory != null)
            {
                _genericSerializer?.RegisterCustomSerializer(_cursorFactory);
                _genericSerializer?.RegisterCustomDeserializer(_cursorFactory);

                _objectTextSerializer?.RegisterCustomSerializer(_cursorFactory);
                _objectTextSerializer?.RegisterCustomDeserializer(_cursorFactory);
            }

            App.TextureFactory = _textureFactory = CreateTextureFactory();
            if (_textureFactory != null)
            {
                _genericSerializer?.RegisterCustomSerializer(_textureFactory);
                _genericSerializer?.RegisterCustomDeserializer(_textureFactory);

                _objectTextSerializer?.RegisterCustomSerializer(_textureFactory);
                _objectTextSerializer?.RegisterCustomDeserializer(_textureFactory);
            }

            App.ShaderFactory = _shaderFactory = CreateShaderFactory();
            if (_shaderFactory != null)
            {
                _genericSerializer?.RegisterCustomSerializer(_shaderFactory);
                _genericSerializer?.RegisterCustomDeserializer(_shaderFactory);

                _objectTextSerializer?.RegisterCustomSerializer(_shaderFactory);
                _objectTextSerializer?.RegisterCustomDeserializer(_shaderFactory);
            }

            App.SoundFactory = _soundFactory = CreateSoundFactory();
            if (_soundFactory != null)
            {
                _genericSerializer?.RegisterCustomSerializer(_soundFactory);
                _genericSerializer?.RegisterCustomDeserializer(_soundFactory);

                _objectTextSerializer?.RegisterCustomSerializer(_soundFactory);
                _objectTextSerializer?.RegisterCustomDeserializer(_soundFactory);
            }

            // Other.
            DynamicFont.Default = _defaultFont = CreateDefaultFont();

            // Create controller after everything is initialized.
            App.Director = _director = CreateDirector();
            _director.DefaultCursor = CreateDefaultCursor();
            App.Rand = _rand = CreateRand();
            App.Scripts =_scripts = CreateScriptManager();
            if (_scripts != null)
            {
                _genericSerializer?.RegisterCustomDeserializer(_scripts);
                _objectTextSerializer?.RegisterCustomDeserializer(_scripts);
            }

            // Create dev tools last, so it can access anything it needs.
            if (ShouldCreateDeveloperTools())
            {
                App.Dev = _dev = CreateDeveloperTools();
                if (_dev != null) _director.PushDevState(_dev);
            }

            // Give subclasses the opportunity to register custom serializers and deserializers at a time they know
            // all singletons are initialized.
            RegisterCustomSerializersAndDeserializers();

            // Initialize.
            Initialize();

            // Run the game.
            Logger.Log("Starting main game loop...");
            foreach (var r in GetRunIterator())
            {
                // Report exception.
                if (_unhandledException != null) OnUnhandledException(_unhandledException);

                yield return r;
            }
        }

        /// <summary>
        /// Called after all most components are initialized but before the run iterator is called.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Called after the game loop ends, immediately before <see cref="Exiting"/> is invoked and before <see cref="Dispose()"/> is called.
        /// </summary>
        protected virtual void OnExiting()
        {
        }

        /// <summary>
        /// Dispose of all app resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose of all app resources.
        /// </summary>
        /// <param name="disposing">True if managed and unmanaged resources should be released.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == false)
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

                    if (_keyboard != null)
                    {
                        _keyboard.Dispose();
                        _keyboard = null;
                        Logger.Log("Disposed keyboard.");
                    }

                    if (_mouse != null)
                    {
                        _mouse.Dispose();
                        _mouse = null;
                        Logger.Log("Disposed mouse.");
                    }

                    if (_graphics != null)
                    {
                        _graphics.Dispose();
                        _graphics = null;
                        Logger.Log("Disposed graphics manager.");
                    }

                    if (_window != null)
                    {
                        _window.Close();
                        _window.Dispose();
                        _window = null;
                        Logger.Log("Disposed window.");
                    }

                    if (_logFile != null)
                    {
                        Logger.Log("Closing log output file...");
                        Logger.UnregisterLogOutputWriter(_logFile);
                        _logFile.Close();
                        _logFile = null;
                    }
                }

                App.SetComponents(null);

                _disposed = true;
            }
        }

        /// <summary>
        /// Change the current directory of the process to <see cref="InitWorkingDirectory"/>.
        /// </summary>
        protected void RestoreInitWorkingDirectory()
        {
            System.IO.Directory.SetCurrentDirectory((string)(Path)InitWorkingDirectory);
        }

        /// <summary>
        /// Sets up the logging system.
        /// </summary>
        protected virtual void SetupLogging()
        {
            _logFile = Logger.SetupLogOutputFile(GetLogFilePath());

            Logger.SetupInterceptConsoleIO();

            Logger.Log("Logging successful initialized.");
            Logger.Log($"Local: {CultureInfo.CurrentCulture}");
            Logger.Log($"Language: {CultureInfo.CurrentUICulture}");
        }

        /// <summary>
        /// Called by <see cref="ApplicationMain"/> to get the enumerator of ongoing processes to be repeated over
        /// until the application exits.
        /// </summary>
        /// <returns>Enumerator.</returns>
        /// <remarks>
        /// Basically, this application is main loop. While it is run, the entire application is essentially in
        /// "suspension" until the loop exits and the application terminates. There may be times, however, when the
        /// application is actually suspended, such as when loading or saving a game. There may also be times when a
        /// modal dialog is presented and all background processes should be handled by the dialog. For these
        /// purposes, individual states may override this method.
        /// </remarks>
        protected virtual IEnumerable<ApplicationMainIterationResult> GetRunIterator()
        {
            return _director.GetRunIterator(GetInitState());
        }

        /// <summary>
        /// Called before <see cref="GetRunIterator"/> to get the app's initial state.
        /// </summary>
        /// <returns>Initial state.</returns>
        protected virtual IAppState GetInitState()
        {
            return this;
        }

        /// <summary>
        /// Whether to create dev tools for this app. Default is false.
        /// </summary>
        /// <returns>True to create dev tools otherwise false.</returns>
        protected virtual bool ShouldCreateDeveloperTools()
        {
            return false;
        }

        /// <summary>
        /// Initialize the dev tools. Return null to not use a dev tools. Default is a core dev tools with app debug menus.
        /// </summary>
        /// <returns>Dev tools.</returns>
        protected virtual DeveloperTools CreateDeveloperTools()
        {
            var dev = new DeveloperTools();
            
            dev.AddDebugMenus(gui =>
            {
                using (gui.MenuCategory("App"))
                {
                    using (gui.MenuSubCategory("Debug Mode"))
                    {
                        var curMode = _director.DebugMode;
                        foreach (DebugMode mode in Enum.GetValues(typeof (DebugMode)))
                        {
                            if (gui.MenuToggleItem(ToggleButton.Style.Radio, 
                                    mode.ToString(), mode == curMode) == true && mode != curMode)
                                _director.DebugMode = mode;
                        }
                    }

                    using (gui.MenuSubCategory("Devices"))
                    {
                        if (_window != null && gui.MenuItem("Window")) dev.OpenEditorWindow(_window);
                        if (_graphics != null && gui.MenuItem("Graphics")) dev.OpenEditorWindow(_graphics);
                        if (_audio != null && gui.MenuItem("Audio")) dev.OpenEditorWindow(_audio);
                        if (_mouse != null && gui.MenuItem("Mouse")) dev.OpenEditorWindow(_mouse);
                        if (_keyboard != null && gui.MenuItem("Keyboard")) dev.OpenEditorWindow(_keyboard);
                        if (_clock != null && gui.MenuItem("Clock")) dev.OpenEditorWindow(_clock);
                        if (_defaultFont != null && gui.MenuItem("Default Font")) dev.OpenEditorWindow(_defaultFont);
                        if (_director != null && gui.MenuItem("Director")) dev.OpenEditorWindow(_director);
                    }

                    using (gui.MenuSubCategory("GC"))
                    {
                        for (var i = 0; i <= GC.MaxGeneration; i++)
                        {
                            if (gui.MenuItem($"Collect Gen-{i}")) GC.Collect(i);
                        }
                    }

                    if (gui.MenuItem("Profiler")) dev.ShowProfilerWindow();

                    gui.MenuSeparator();

                    if (gui.MenuItem("Exit")) _director.Exit();
                }
            });

            dev.OnRegisterShellVariables += dev2 => dev2.SetScriptVariable("genapp", this);

            return dev;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Put the thread on the backburner until we hear back from the main thread in OnRender.
            if (e.ExceptionObject is Exception ex)
            {
                // If unhandled exception is on main thread, we can handle it immediately.
                if (_director == null || Thread.CurrentThread == _director.MainThread)
                {
                    OnUnhandledException(ex);
                }

                else
                {
                    // Otherwise, catch the call in the next call to OnRender, which is run on the main thread.
                    if (_unhandledException == null) _unhandledException = ex;

                    _director.MainThread.Join();
                }
            }
        }

        /// <summary>
        /// Called when an unhandled exception occurs on this app.
        /// </summary>
        /// <param name="ex">Exception thrown.</param>
        protected virtual void OnUnhandledException(Exception ex)
        {
            Logger.LogError(ex.ToString());
            OnUnhandledExceptionLogged(ex);
            _director?.Exit();

            try
            {
                _window.Close();
                if (DeviceFactory != null) DeviceFactory.ShowErrorBox(ex);
                else DeviceFactory.CurrentPlatform.ShowErrorBox(ex);
            }

            catch
            {
            }
        }

        /// <summary>
        /// Called after an unhandled exception is logged.
        /// </summary>
        /// <param name="ex">Exception thrown.</param>
        protected virtual void OnUnhandledExceptionLogged(Exception ex)
        {
        }

        /// <summary>
        /// Called at app startup to create the device factory that's used for the rest of the app.
        /// </summary>
        /// <returns>Device factory.</returns>
        protected virtual DeviceFactory CreateDeviceFactory()
        {
            DeviceFactory result = DeviceFactory.CurrentPlatform;
            Logger.Log("Created device factory for current platform.");
            return result;
        }

        /// <summary>
        /// Called at app startup to create window. Defaults to 800x600 windowed.
        /// </summary>
        /// <returns>Window object.</returns>
        protected virtual Window CreateWindow()
        {
            var window = DeviceFactory.CreateWindow(GetWindowMode(), GetWindowWindowedLocation(),
                GetWindowWindowedSize(), GetWindowFullscreenMode(), GetWindowMaximized(), GetWindowVerticalSync(),
                GetWindowAntialiasMode(), GetWindowAdapter(), GetWindowCaption(), GetWindowIconFilePath(),
                GetWindowIgnoreDisplayDpi());
            Logger.Log("Created window.");
            return window;
        }

        /// <summary>
        /// Get string for the window's title bar.
        /// </summary>
        /// <returns>Caption.</returns>
        protected virtual string GetWindowCaption()
        {
            return $"Halfling {this.GetType().Name} Application";
        }

        /// <summary>
        /// Get point for the window's location when in windowed mode. Defaults to 0,0.
        /// </summary>
        /// <returns>Window location.</returns>
        protected virtual IntVector2D GetWindowWindowedLocation()
        {
            return new IntVector2D(0, 0);
        }

        /// <summary>
        /// Get point for the window's size when in windowed mode. Defaults to 800,600.
        /// </summary>
        /// <returns>Window size.</returns>
        protected virtual IntVector2D GetWindowWindowedSize()
        {
            return new IntVector2D(800, 600);
        }

        /// <summary>
        /// Whether the window is maximized. Defaults to false.
        /// </summary>
        /// <returns>Whether the window is maximized.</returns>
        protected virtual bool GetWindowMaximized()
        {
            return false;
        }

        /// <summary>
        /// Returns a relative path to an icon file for the window's title bar. Defaults to no icon.
        /// </summary>
        /// <returns>Window icon file path relative to the working directory or null for a default icon.</returns>
        protected virtual string GetWindowIconFilePath()
        {
            return null;
        }

        /// <summary>
        /// Whether to ignore the display DPI when scaling windows or to scale to fit the display DPI. Defaults to false.
        /// </summary>
        /// <returns>True to ignore display DPI when determining window's client area size.</returns>
        protected virtual bool GetWindowIgnoreDisplayDpi()
        {
            return false;
        }

        /// <summary>
        /// Called at app startup to create the graphics manager.
        /// </summary>
        /// <returns>Graphics manager.</returns>
        protected virtual GraphicsManager CreateGraphicsManager()
        {
            GraphicsManager result = DeviceFactory.CreateGraphicsManager(_window);
            Logger.Log("Created graphics manager.");
            return result;
        }

        /// <summary>
        /// Called at app startup to optimize custom primitives for more efficient rendering.
        /// </summary>
        protected virtual void OptimizeCustomPrimitives()
        {
        }

        /// <summary>
        /// Called at app startup to get the window mode. Defaults to <see cref="WindowMode.ResizableWindow"/>.
        /// </summary>
        /// <returns>Window mode.</returns>
        protected virtual WindowMode GetWindowMode()
        {
            return WindowMode.ResizableWindow;
        }

        /// <summary>
        /// Called at app startup to get the window's fullscreen display mode. Defaults to 800x600x32bits.
        /// </summary>
        /// <returns>Fullscreen display mode.</returns>
        protected virtual DisplayMode GetWindowFullscreenMode()
        {
            return new DisplayMode(800, 600, 32);
        }

        /// <summary>
        /// Called at app startup to determine if vertical sync should be turned on or off. Turning it on lowers frame rate. Defaults to false.
        /// </summary>
        /// <returns>Vertical sync mode.</returns>
        protected virtual bool GetWindowVerticalSync()
        {
            return false;
        }

        /// <summary>
        /// Called at app startup to determine if antialiasing should be enabled. Defaults to <see cref="AntialiasMode.None"/>.
        /// </summary>
        /// <returns>Anti-alias mode.</returns>
        protected virtual AntialiasMode GetWindowAntialiasMode()
        {
            return AntialiasMode.None;
        }

        /// <summary>
        /// Called at app startup to determine which graphics display adapter to use. Defaults to 0.
        /// </summary>
        /// <returns>Adapter.</returns>
        protected virtual int GetWindowAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Called at app startup to create cursor factory.
        /// </summary>
        /// <returns>Cursor factory, or null for none.</returns>
        protected virtual ICursorFactory CreateCursorFactory()
        {
            return new CursorFactory(_window);
        }

        /// <summary>
        /// Called at app startup to create texture factory.
        /// </summary>
        /// <returns>Texture factory, or null for none.</returns>
        protected virtual ITextureFactory CreateTextureFactory()
        {
            return new TextureFactory(_graphics);
        }

        /// <summary>
        /// Called at app startup to create shader factory.
        /// </summary>
        /// <returns>Shader factory, or null for none.</returns>
        protected virtual IShaderFactory CreateShaderFactory()
        {
            return new ShaderFactory(_graphics);
        }

        /// <summary>
        /// Called at app startup to create the audio manager. Default is null if an exception is thrown when creating it.
        /// </summary>
        /// <returns>Audio manager.</returns>
        protected virtual AudioManager CreateAudioManager()
        {
            try
            {
                AudioManager result = DeviceFactory.CreateAudioManager();
                Logger.Log("Created audio manager.");
                return result;
            }

            catch (Exception ex)
            {
                Logger.LogError($"Error creating AudioManager: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Called at app startup to create sound factory.
        /// </summary>
        /// <returns>Sound factory, or null for none.</returns>
        protected virtual ISoundFactory CreateSoundFactory()
        {
            return new SoundFactory(_audio);
        }

        /// <summary>
        /// Called at app startup to create the mouse.
        /// </summary>
        /// <returns>Mouse device.</returns>
        protected virtual Mouse CreateMouse()
        {
            Mouse result = DeviceFactory.CreateMouse(_window, GetMouseHideCursor());
            Logger.Log("Created mouse.");
            return result;
        }

        /// <summary>
        /// Whether to hide the mouse cursor when it is over the window.
        /// </summary>
        /// <returns>True to hide the cursor. Default is false.</returns>
        protected virtual bool GetMouseHideCursor()
        {
            return false;
        }

        /// <summary>
        /// Called at app startup to create the keyboard.
        /// </summary>
        /// <returns>Keyboard device.</returns>
        protected virtual Keyboard CreateKeyboard()
        {
            Keyboard result = DeviceFactory.CreateKeyboard(_window);
            Logger.Log("Created keyboard.");
            return result;
        }

        /// <summary>
        /// Called at app startup to create the high resolution clock.
        /// </summary>
        /// <returns>Clock.</returns>
        protected virtual HighResClock CreateClock()
        {
            var result = new HighResClock();
            Logger.Log("Created clock.");
            return result;
        }

        /// <summary>
        /// Called at app startup to create the network messenger.
        /// </summary>
        /// <returns>Network messenger.</returns>
        protected virtual NetworkMessenger CreateNetworkMessenger()
        {
            NetworkMessenger result = new NetworkMessenger();
            Logger.Log("Created network messenger.");
            return result;
        }

        /// <summary>
        /// Return the default cursor for this app. Defaults to <see cref="Resources.CursorArrow"/> from Halfling core.
        /// </summary>
        /// <returns>Arrow cursor.</returns>
        protected virtual Cursor CreateDefaultCursor()
        {
            return _cursorFactory?.Create(Resources.CursorArrow, new IntVector2D(0, 0));
        }

        /// <summary>
        /// Return the default dynamic font. Defaults to <see cref="FontFamily.GenericSansSerif"/>.
        /// </summary>
        /// <returns>The default dynamic font.</returns>
        protected virtual DynamicFont CreateDefaultFont()
        {
            FontFamily family = new FontFamily(GenericFontFamilies.SansSerif);
            DynamicFont result = new DynamicFont(family, false, _graphics);
            Logger.Log("Created default font.");
            return result;
        }

        /// <summary>
        /// Called before the <see cref="AppState.RunIterator"/> is called to create the director.
        /// </summary>
        /// <returns>Object.</returns>
        protected virtual Director CreateDirector()
        {
            var controller = new Director(GetControllerDebugMode(), GetControllerAutoPause());
            return controller;
        }

        /// <summary>
        /// Called when creating director to get the debug mode.
        /// </summary>
        /// <returns>Debug mode. Default is <see cref="DebugMode.FpsInCorner"/>.</returns>
        protected virtual DebugMode GetControllerDebugMode()
        {
            return DebugMode.FpsInCorner;
        }

        /// <summary>
        /// Called when creating director to get whether to auto pause when window is unfocused.
        /// </summary>
        /// <returns>Whether to auto pause. Default is false.</returns>
        protected virtual bool GetControllerAutoPause()
        {
            return false;
        }

        /// <summary>
        /// Called before the <see cref="AppState.RunIterator"/> is called to create the random number generator.
        /// </summary>
        /// <returns>Object.</returns>
        protected virtual Rand CreateRand()
        {
            return new FastRand();
        }

        /// <summary>
        /// Called before the <see cref="AppState.RunIterator"/> is called to create the script manager.
        /// </summary>
        /// <returns>Object.</returns>
        protected virtual ScriptManager CreateScriptManager()
        {
            return new ScriptManager();
        }

        /// <summary>
        /// Called just after all app singletons are ready and immediately before <see cref="Initialize"/> is called.
        /// </summary>
        protected virtual void RegisterCustomSerializersAndDeserializers()
        {
        }

        BinarySerializer IAppComponents.BinarySerializer => _binarySerializer;

        ObjectTextSerializer IAppComponents.ObjectTextSerializer => _objectTextSerializer;

        Window IAppComponents.Window => _window;

        GraphicsManager IAppComponents.Graphics => _graphics;

        ICursorFactory IAppComponents.CursorFactory => _cursorFactory;

        ITextureFactory IAppComponents.TextureFactory => _textureFactory;

        IShaderFactory IAppComponents.ShaderFactory => _shaderFactory;

        AudioManager IAppComponents.Audio => _audio;

        ISoundFactory IAppComponents.SoundFactory => _soundFactory;

        Mouse IAppComponents.Mouse => _mouse;

        Keyboard IAppComponents.Keyboard => _keyboard;

        HighResClock IAppComponents.Clock => _clock;

        Director IAppComponents.Director => _director;

        Rand IAppComponents.Rand => _rand;

        AppPreferences IAppComponents.Preferences => _preferences;

        ScriptManager IAppComponents.Scripts => _scripts;

        DeveloperTools IAppComponents.Dev => _dev;
    }
}
