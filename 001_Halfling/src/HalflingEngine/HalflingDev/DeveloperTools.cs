using IronPython.Runtime.Types;
using Microsoft.Scripting.Hosting;
using Halfling.Application;
using Halfling.Developer.Editing;
using Halfling.Developer.Profiling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.IO;
using Halfling.Input;
using Halfling.Logging;
using Halfling.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

// Developer tools!
namespace Halfling.Developer
{
    /// <summary>
    /// A set of developer and QA tools to view debug stuff at runtime while people play. All of these are visual elements that are optionally drawn atop the actual game.
    /// </summary>
    public partial class DeveloperTools : GuiRoot
    {
        #region Events
        /// <summary>
        /// Event invoked when shell variables should be registered with the Python scope. These should always assume no shell variables have been registered already, and simply overwrite existing variables with new values of the same name.
        /// </summary>
        public event Action<DeveloperTools> OnRegisterShellVariables;
        #endregion
        #region Public Properties
        /// <summary>
        /// True when the in-game console is visible.
        /// </summary>
        public bool IsShowing
        { get { return _topWindow.SelfActive; } }
        #endregion
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public DeveloperTools()
            : base(null)
        {
            AutoClear = false;

            // Setup window
            _topWindow = new WindowBox();
            _topWindow.AnchorRect = AnchorPresets.TopStretch;
            _topWindow.Height = App.Preferences?.Get<float>("Developer.ConsoleHeight", 30) ?? 30;
            _topWindow.SelfActive = false;
            _topWindow.NineSlice.Flags = NineSliceFlags.Bottom | NineSliceFlags.Center;
            _topWindow.TitleBox.Height = 24;
            _topWindow.TitleBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight;
            _topWindow.DragController.SelfActive = false;
            _topWindow.ResizeController.MinSize = new Vector2D(0, 30);
            _topWindow.TitleLabel.SelfActive = false;
            _topWindow.RaiseController.SelfActive = false;
            _topWindow.TitleBox.NineSlice.CopySettingsFrom(MenuBar.Default.NineSlice);
            AddChild(_topWindow);
            _topWindow.ResizeController.EdgeDragEnded += (a, b) =>
            {
                App.Preferences?.Set("Developer.ConsoleHeight", _topWindow.Height);
            };

            // Fill the title bar with the debug menus
            var components = new QuickWidgetManager(OnMenuBarGui, _topWindow.TitleBox);

            _topWindow.TitleBox.Components.Add(components);

            // Create the script console
            _console = new ScriptConsole(Logger.History, ExecuteCommand);
            _console.AnchorRect = AnchorPresets.Fill;
            _console.NineSlice.Flags = NineSliceFlags.Center;
            _topWindow.AddChild(_console);
        }
        /// <summary>
        /// Shows the console.
        /// </summary>
        public void ShowConsole()
        {
            _topWindow.SelfActive = true;
        }
        /// <summary>
        /// Hides the console.
        /// </summary>
        public void HideConsole()
        {
            _topWindow.SelfActive = false;
        }
        /// <summary>
        /// Call when a GUI should be rendered with a Quick gui definition, every frame.
        /// </summary>
        /// <param name="onQuickGui"></param>
        public void AddDebugMenus(QuickGuiCallback onQuickGui)
        {
            if (onQuickGui == null)
                throw new ArgumentNullException(nameof(onQuickGui));
            _debugMenuCallbacks.Add(onQuickGui);
        }
        /// <summary>
        /// Call to un-register, the Quick GUI call to render the debug menus.
        /// </summary>
        /// <param name="onQuickGui"></param>
        public void RemoveDebugMenus(QuickGuiCallback onQuickGui)
        {
            if (onQuickGui == null)
                throw new ArgumentNullException(nameof(onQuickGui));
            _debugMenuCallbacks.Remove(onQuickGui);
        }
        /// <summary>
        /// Opens an editor window for the given object (probably an IEditable).
        /// </summary>
        /// <param name="obj"></param>
        public void OpenEditorWindow(Object obj)
        {
            var qwb = _ef.CreateEditorWindow(obj);
            qwb.Location = UIMouseLocation;
            RootWidget.AddChild(qwb);

            qwb.CloseButton.Clicked += (a,b) =>
            {
                RootWidget.Children.Remove(qwb);
            };
        }
        /// <summary>
        /// Developer tool for viewing any texture present in the game.
        /// </summary>
        /// <param name="tex"></param>
        public void ViewTexture(Texture tex)
        {
            if (tex == null)
                throw new ArgumentNullException(nameof(tex));

            var previewWindow = new WindowBox();
            previewWindow.Rect = new Rect(100, 100, 200, 200);
            var filePath = tex.CreateParams.FilePath;
            previewWindow.TitleText = filePath != null ? (string)(Path)filePath : "Texture";

            var imgBox = new Image(tex);
            imgBox.AnchorRect = AnchorPresets.Fill;
            imgBox.Sprite.ScaleMode = SpriteScaleMode.FitMaintainAspect;
            previewWindow.AddChild(imgBox);
            AddChild(previewWindow);

            previewWindow.CloseButton.Clicked += (sender, e) => RootWidget.Children.Remove(previewWindow);
        }
        /// <summary>
        /// Shows the in game profiler window to break down where CPU time is being spent.
        /// </summary>
        public void ShowProfilerWindow()
        {
            if (_profilerWindow != null)
                return;

            _profilerWindow = new ProfilerWindow();
            _profilerWindow.Location = new Vector2D(200, 200);
            AddChild(_profilerWindow);

            _profilerWindow.CloseButton.Clicked += (sender, e) => HideProfilerWindow();
        }
        /// <summary>
        /// Hides the in game profiler window.
        /// </summary>
        public void HideProfilerWindow()
        {
            if (_profilerWindow != null)
            {
                RootWidget.Children.Remove(_profilerWindow);
                _profilerWindow = null;
            }
        }
        /// <summary>
        /// Executes a Python script as if the player had typed it in the console.
        /// </summary>
        /// <param name="command"></param>
        public void ExecuteCommand(String command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (_pythonScope == null)
                InitializePythonScope();

            // Echo the command give typed in so console has same behavior as a terminal
            _pythonCommandWriter.WriteLine($"> {command}");

            try
            {
                _pythonScope.SetVariable("state", App.Director.PeekState()); // Allows python to check the current custom-set app state

                // Run the command as-is
                App.Scripts.ExecuteString(command, _pythonScope, Microsoft.Scripting.SourceCodeKind.SingleStatement);
            }
            catch (Exception ex)
            {
                Logger.CreateLogInputWriter(LogTypes.ScriptOutputError).WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Defines a script variable that can be accessed by name from the console.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="value"></param>
        public void SetScriptVariable(String variable, Object value)
        {
            if (_pythonScope == null)
                InitializePythonScope();
            _pythonScope.SetVariable(variable, value);
        }
        /// <summary>
        /// Call to draw debug graphics
        /// </summary>
        /// <param name="drawCustomCallback"></param>
        public void DrawCustomOverlay(Action drawCustomCallback)
        {
            if (drawCustomCallback == null)
                throw new ArgumentNullException(nameof(drawCustomCallback));
            _debugDrawActions.Enqueue(drawCustomCallback);
        }
        /// <summary>
        /// Debug method for drawing rectangles, only has effect at end of frame.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="color"></param>
        public void DrawRect(Rect rect, Color color)
        {
            DrawRect(rect, color, Matrix.ProjectionOrthographic(App.Graphics));
        }
        /// <summary>
        /// Debug method for drawing rectangles, only has effect at end of frame. Allows you to override transform for custom geometry.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="color"></param>
        /// <param name="objToViewport"></param>
        public void DrawRect(Rect rect, Color color, Matrix objToViewport)
        {
            _debugDrawActions.Enqueue(() =>
            {
                App.Graphics.Transform = objToViewport;
                App.Graphics.SetToMaterial(null);

                App.Graphics.Draw(new Seg(rect.LeftEdge, color));
                App.Graphics.Draw(new Seg(rect.TopEdge, color));
                App.Graphics.Draw(new Seg(rect.RightEdge, color));
                App.Graphics.Draw(new Seg(rect.BottomEdge, color));
            });
        }
        /// <summary>
        /// Debug method for drawing rectangles, only has effect at end of frame.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="color"></param>
        public void DrawFilledRect(Rect rect, Color color)
        {
            DrawFilledRect(rect, color, Matrix.ProjectionOrthographic(App.Graphics));
        }
        /// <summary>
        /// Debug method for drawing rectangles, only has effect at end of frame. Allows you to override transform for custom geometry.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="color"></param>
        /// <param name="objToViewport"></param>
        public void DrawFilledRect(Rect rect, Color color, Matrix objToViewport)
        {
            _debugDrawActions.Enqueue(() =>
            {
                App.Graphics.Transform = objToViewport;
                App.Graphics.SetToMaterial(null);
                App.Graphics.Draw(new Quad(rect, color));
            });
        }
        /// <summary>
        /// Debug method for drawing segments, only has effect at end of frame.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="color"></param>
        public void DrawLine(Segment segment, Color color)
        {
            DrawLine(segment, color, Matrix.ProjectionOrthographic(App.Graphics));
        }
        /// <summary>
        /// Debug method for drawing segments, only has effect at end of frame. Allows you to override transform for custom geometry.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="color"></param>
        /// <param name="objToViewport"></param>
        public void DrawLine(Segment segment, Color color, Matrix objToViewport)
        {
            _debugDrawActions.Enqueue(() =>
            {
                App.Graphics.Transform = objToViewport;
                App.Graphics.SetToMaterial(null);
                App.Graphics.Draw(new Seg(segment, color));
            });
        }
        /// <summary>
        /// Debug method for drawing circle's outlines, only has effect at end of frame.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="color"></param>
        public void DrawCircle(Circle circle, Color color, int sides = 32)
        {
            DrawCircle(circle, color, Matrix.ProjectionOrthographic(App.Graphics), sides);
        }
        /// <summary>
        /// Debug method for drawing circle's outlines, only has effect at end of frame. Allows you to override transform for custom geometry.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="color"></param>
        /// <param name="objToViewport"></param>
        public void DrawCircle(Circle circle, Color color, Matrix objToViewport, int sides = 32)
        {
            _debugDrawActions.Enqueue(() =>
            {
                App.Graphics.Transform = objToViewport;
                App.Graphics.SetToMaterial(null);
                Angle slice = Angle.ThreeSixty / sides;
                for (int i = 0; i < sides; ++i)
                {
                    var p1 = circle.Center + Vector2D.FromAngle(i * slice) * circle.Radius;
                    var p2 = circle.Center + Vector2D.FromAngle((i + 1) * slice) * circle.Radius;
                    App.Graphics.Draw(new Seg(new Segment(p1, p2), color));
                }
            });
        }
        /// <summary>
        /// Debug method for drawing circle's filled in, only has effect at end of frame. 
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="color"></param>
        public void DrawFilledCircle(Circle circle, Color color, int sides = 32)
        {
            DrawFilledCircle(circle, color, Matrix.ProjectionOrthographic(App.Graphics), sides);
        }
        /// <summary>
        /// Debug method for drawing circle's filled in, only has effect at end of frame. Allows you to override transform for custom geometry.
        /// NOTE: Calling this method after TemporaryEffectsEnded will have no effect until the next application frame.
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="color"></param>
        /// <param name="objToViewport"></param>
        public void DrawFilledCircle(Circle circle, Color color, Matrix objToViewport, int sides = 32)
        {
            _debugDrawActions.Enqueue(() =>
            {
                App.Graphics.Transform = objToViewport;
                App.Graphics.SetToMaterial(null);
                Angle slice = Angle.ThreeSixty / sides;
                for (int i = 0; i < sides; ++i)
                {
                    var p1 = circle.Center + Vector2D.FromAngle(i * slice) * circle.Radius;
                    var p2 = circle.Center + Vector2D.FromAngle((i + 1) * slice) * circle.Radius;
                    App.Graphics.Draw(new Tri(circle.Center, p1, p2, color));
                }
            });
        }
        /// <summary>
        /// For debugging -- draw some text at the specified location (in screen space).
        /// </summary>
        /// <param name="text"></param>
        /// <param name="loc"></param>
        /// <param name="color"></param>
        public void DrawText(String text, Vector2D loc, Color color)
        {
            _debugDrawActions.Enqueue(() =>
            {
                App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics);
                DynamicFont.Default.DrawText(App.Graphics, text, loc, color, new Color(0, 0, 0, 0.5f), 16, FontStyle.Regular, 0, false);
            });
        }
        /// <summary>
        /// Draws text at a location given in a custom space, converted to screen space by the given transform.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="loc"></param>
        /// <param name="color"></param>
        /// <param name="objToViewport"></param>
        public void DrawText(String text, Vector2D loc, Color color, Matrix objToViewport)
        {
            var viewLocToWorld = Matrix.ProjectionOrthographic(App.Graphics).Invert() * objToViewport;
            var worldLoc = viewLocToWorld.TransformPoint(loc);
            DrawText(text, worldLoc, color);
        }
        /// <summary>
        /// Prints an arbitrary string this frame. This will only be displayed during this frame. Call print the next frame if you want the string to persist and a subsequent update process.
        /// </summary>
        /// <param name="text"></param>
        public void Print(string text)
        {
            _debugPrintText.AppendLine(text);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Initiaizes the python scope for this app on first use, allows one time setup for the python dev enviornment api
        /// </summary>
        private void InitializePythonScope()
        {
            _pythonScope = App.Scripts.CreateScope();
            _pythonScope.SetVariable("app", DynamicHelpers.GetPythonTypeFromType(typeof(App))); // Allows access to the static app methods by exposing a Python reference type
            _pythonScope.SetVariable("edit", new Action<object>(OpenEditorWindow));
            _pythonScope.SetVariable("texview", new Action<Texture>(ViewTexture));
            _pythonScope.SetVariable("dev", this); // Gives a reference to the dev tools itself

            _pythonCommandWriter = Logger.CreateLogInputWriter(LogTypes.ScriptInput);

            // Registers variables on first configuration (we do this only once, multi-mod support requires that we don't un-register ones...so this is more or less a lazy initialization design)
            OnRegisterShellVariables?.Invoke(this);
        }
        /// <summary>
        /// Called when the menu bar is redrawn, since pretty much all input and such is lazily rebuilt.
        /// </summary>
        /// <param name="gui"></param>
        private void OnMenuBarGui(QuickGui gui)
        {
            foreach (var cb in _debugMenuCallbacks)
                cb(gui);

            using (gui.MenuCategory("Console", QuickWidgetModifiers.Dock(DockMode.Right)))
            {
                using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28), QuickWidgetModifiers.AutoWidth, QuickWidgetModifiers.MinAutoWidth(250), QuickWidgetModifiers.MaxAutoWidth(250)))
                {
                    gui.Label($" Log History: ", QuickWidgetModifiers.PercentileWidth(60), QuickWidgetModifiers.TextAlignLeft);
                    Logger.History.MaxLogEntries = (int)Math.Max(1, gui.UInt32EditField((uint)Logger.History.MaxLogEntries, QuickWidgetModifiers.PercentileWidth(40)));
                }

                using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28), QuickWidgetModifiers.AutoWidth, QuickWidgetModifiers.MinAutoWidth(250), QuickWidgetModifiers.MaxAutoWidth(250)))
                {
                    gui.Label($" Command History: ", QuickWidgetModifiers.PercentileWidth(60), QuickWidgetModifiers.TextAlignLeft);
                    _console.MaxCommandHistory = (int)gui.UInt32EditField((uint)_console.MaxCommandHistory, QuickWidgetModifiers.PercentileWidth(40));
                }

                if (gui.MenuItem("Clear Log"))
                    Logger.History.Clear();
                if (gui.MenuItem("Clear Commands"))
                    _console.ClearCommandHistory();
            }
            
        }
        /// <summary>
        /// Handles the hotkeys that toggle the console and the profiler window.
        /// </summary>
        /// <param name="inputParent"></param>
        protected override void Input(StateMethodInvoker inputParent)
        {
            Profiler.PauseProfiling();
            base.Input(inputParent);

            if (App.Keyboard.HotkeyPressed(Key.ViControl, Key.ViTildeBacktick))
            {
                if (IsShowing)
                    HideConsole();
                else
                    ShowConsole();
            }

            // Check profiler state, if exists we are already grabbing stats for it
            if (App.Keyboard.HotkeyPressed(Key.ViControl, Key.ViTildeBacktick, Key.ViP))
            {
                if (_profilerWindow != null)
                    HideProfilerWindow();
                else
                    ShowProfilerWindow();
            }
            Profiler.ResumeProfiling();

            if (!Reacted)
                inputParent();
        }
        /// <summary>
        /// Renders the debug overlay for the game state.
        /// </summary>
        /// <param name="drawParent"></param>
        protected override void Draw(StateMethodInvoker drawParent)
        {
            drawParent();

            Profiler.PauseProfiling();

            // Render all custom debugging methods first
            while (_debugDrawActions.TryDequeue(out var a))
            {
                using (App.Graphics.PushTransform())
                {
                    a();
                }
            }

            // Then draw things like profiler UI, debug overlays, console on top of it
            DynamicFont.Default.DrawText(App.Graphics, _debugPrintText.ToString(), Vector2D.Zero, Color.Red, Color.Black, (int)(16 * GlobalUIScale), FontStyle.Regular, 0, true);
            _debugPrintText.Clear();

            base.Draw(drawParent);
            Profiler.ResumeProfiling();
        }
        /// <summary>
        /// Updates the developer console aspects of the tools, not the entire game. Do not use this to update game state in game dev mode.
        /// </summary>
        /// <param name="updateParent"></param>
        protected override void Update(StateMethodInvoker updateParent)
        {
            updateParent();

            Profiler.PauseProfiling();
            base.Update(updateParent);
            Profiler.ResumeProfiling();
        }
        /// <summary>
        /// Returns the debug info of the parent.
        /// </summary>
        /// <returns></returns>
        protected override string GetDebugText(DebugTextInvoker getParentDebugText)
        {
            return getParentDebugText();
        }
        #endregion
        #region Internal Fields
        /// <summary>
        /// Contains all debugging callbacks to render overlays in the editor.
        /// </summary>
        private readonly List<QuickGuiCallback> _debugMenuCallbacks = new List<QuickGuiCallback>();
        /// <summary>
        /// Holds all debug drawing actions to the current window that need to be done at the end of the frame.
        /// </summary>
        private readonly ConcurrentQueue<Action> _debugDrawActions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Stores all debug text drawcalls that are valid this frame.
        /// </summary>
        private readonly StringBuilder _debugPrintText = new StringBuilder();
        /// <summary>
        /// Ye 'ol editor factory!
        /// </summary>
        private readonly EditorFactory _ef = new EditorFactory() { AllowPopouts = true };
        /// <summary>
        /// Optional window displaying profiling information on current CPU and GPU states, if not-null.
        /// </summary>
        private ProfilerWindow _profilerWindow = null; 
        #endregion
        #region Private Fields
        /// <summary>
        /// When visible, this is the window box containing the dev console
        /// </summary>
        private WindowBox _topWindow = null;
        /// <summary>
        /// Console widget
        /// </summary>
        private ScriptConsole _console = null; 
        #endregion
    }
}
