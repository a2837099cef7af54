using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Halfling.Application;
using Halfling.Developer.Editing;
using Halfling.Developer.Profiling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Input;
using Halfling.Logging;
using Halfling.MathX;
using Halfling.Pooling;
using Halfling.Shell;
using Halfling.Timing;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using Microsoft.Scripting.Hosting;
using SourceCodeKind = Microsoft.Scripting.SourceCodeKind;
using FontStyle = System.Drawing.FontStyle;

namespace Halfling.Developer;

/** @brief A debug environment
*
* DeveloperTools is a singleton helper managed by Halfling. It splits its process into two
* parts. One, an input handler that interprets and passes along developert key presses
* to the developer tools framework. The second is a drawing function that queues up debug
* drawing commands. The reason they are split is that input processing is done on the game
* thread, but rendering can happen on a background thread.
*/
public class DeveloperTools : GuiRoot {
	private readonly EditorFactory _ef = new EditorFactory {
		AllowPopouts = true,
	};
	private readonly WindowBox _topWindow;
	private readonly ScriptConsole _console;
	private ScriptScope? _pythonScope;
	private TextWriter? _pythonCommandWriter;

	private readonly List<QuickGuiCallback> _debugMenuCallbacks = new();
	private ProfilerWindow? _profilerWindow;

	private readonly ConcurrentQueue<(Time time, Action action)> _debugDrawActions = new();
	private readonly StringBuilder _debugPrintText = new();

	/** @brief An event to manage external shell variables */
	public event Action<DeveloperTools>? OnRegisterShellVariables;

	/** @brief Whether the debug console is currently open */
	public bool IsShowing => _topWindow.SelfActive;

	/** @brief Create a new @ref DeveloperTools instance
	*
	* Create a new @ref DeveloperTools instance. You shouldn't ever have to worry about
	* doing this, as this is called a single time by @ref Halfling. That is the only
	* time that @ref DeveloperTools instance should ever be created.
	*/
	public DeveloperTools() : base(null, true) {
		AutoClear = false;
		_topWindow = new WindowBox {
			AnchorRect = AnchorPresets.TopStretch,
			Height = App.Preferences?.Get("Developer.ConsoleHeight", 30f) ?? 30f,
			SelfActive = false,
			NineSlice = {
				Flags = NineSliceFlags.Bottom | NineSliceFlags.Center,
			},
			TitleBox = {
				Height = 24.0f,
				Children = {
					LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight,
				},
			},
			DragController = {
				SelfActive = false,
			},
			ResizeController = {
				MinSize = new Vector2D(0, 30f),
			},
			TitleLabel = {
				SelfActive = false,
			},
			RaiseController = {
				SelfActive = false,
			},
		};
		_topWindow.TitleBox.NineSlice.CopySettingsFrom(MenuBar.Default.NineSlice);
		AddChild(_topWindow);

		_topWindow.ResizeController.EdgeDragEnded += (_, _) => {
			App.Preferences?.Set("Developer.ConsoleHeight", _topWindow.Height);
		};

		var menuBar = new QuickWidgetManager(OnMenuBarGui, _topWindow.TitleBox);
		_topWindow.TitleBox.Components.Add(menuBar);

		_console = new ScriptConsole(Logger.History, ExecuteCommand) {
			AnchorRect = AnchorPresets.Fill,
			NineSlice = {
				Flags = NineSliceFlags.Center,
			},
		};
		_topWindow.AddChild(_console);
	}

	/** @brief Show the console */
	public void ShowConsole() => _topWindow.SelfActive = true;

	/** @brief Hide the console */
	public void HideConsole() => _topWindow.SelfActive = false;

	/**
	* @brief Add menus in the debug menu bar
	* @param onQuickGui An @ref Halfling.Gui.Quick.QuickGui callback to hook gui widgets to
	*/
	public void AddDebugMenus(QuickGuiCallback onQuickGui) {
		if(onQuickGui == null)
			throw new ArgumentNullException(nameof(onQuickGui));
		_debugMenuCallbacks.Add(onQuickGui);
	}

	/**
	* @brief Remove a debug menu callback
	* @param onQuickGui A callback to remove from the debug menu bar.
	*/
	public void RemoveDebugMenus(QuickGuiCallback onQuickGui) {
		if(onQuickGui == null)
			throw new ArgumentNullException(nameof(onQuickGui));
		_debugMenuCallbacks.Remove(onQuickGui);
	}

	/**
	* @brief Open an editor window to edit a specific object instance
	* @param obj An object to edit
	*
	* This method has no return value. It opens a @ref Halfling.Gui.WindowBox instance and adds it to
	* the main @ref Halfling.Gui.GuiRoot through @ref DeveloperTools. That window is populated with widgets
	* that allow editing of the fields and properties of the target object instance.
	* @see Halfling/Source/Halfling/Developer/Editing/EditorFactory.cs
	* @see Halfling/Source/Halfling/Developer/Editing/EditorFactory(Editors).cs
	*/
	public void OpenEditorWindow(object obj) {
		var qwb = _ef.CreateEditorWindow(obj, null, null, null);
		qwb.Location = UIMouseLocation;
		RootWidget.AddChild(qwb);
		qwb.CloseButton.Clicked += (_, _) => {
			RootWidget.Children.Remove(qwb);
		};
	}

	/**
	* @brief Open an editor window to edit a specific object instance (the name the game's shell commands use)
	* @param obj An object to edit
	* @see OpenEditorWindow
	*/
	public void Edit(object obj) => OpenEditorWindow(obj);

	/**
	* @brief Open a texture preview window
	* @param tex A texture instance to display
	*
	* This method has no return value. It opens a @ref Halfling.Gui.WindowBox instance and adds it to
	* the main @ref Halfling.Gui.GuiRoot through @ref DeveloperTools with a @ref Halfling.Gui.Image widget
	* that displays the requested texture instance
	*/
	public void ViewTexture(Texture tex) {
		if(tex == null)
			throw new ArgumentNullException(nameof(tex));
		var previewWindow = new WindowBox {
			Rect = new Rect(100, 100, 200, 200),
			TitleText = tex.CreateParams.FilePath ?? "Texture",
		};
		var img = new Image(tex) {
			AnchorRect = AnchorPresets.Fill,
			Sprite = {
				ScaleMode = SpriteScaleMode.FitMaintainAspect,
			},
		};
		previewWindow.AddChild(img);
		AddChild(previewWindow);
		previewWindow.CloseButton.Clicked += (_, _) => {
			RootWidget.Children.Remove(previewWindow);
		};
	}

	/** @brief Open a profiling window
	*
	* This method has no return value. Opens a profiler window which connects into the @ref Profiler profiling
	* sections to display live performance data. If you've instrumented your code
	* with basic perfomance @ref ProfilingSection instances you can make use of this tool
	* to visualize how well your code is performing at runtime.
	*/
	public void ShowProfilerWindow() {
		if(_profilerWindow != null)
			return;
		_profilerWindow = new ProfilerWindow {
			Location = new Vector2D(200, 200),
		};
		AddChild(_profilerWindow);
		_profilerWindow.CloseButton.Clicked += (_, _) => {
			HideProfilerWindow();
		};
	}

	/** @brief Hide a profiling window
	*
	* Close a previously opened profiling window.
	* @see ShowProfilerWindow
	*/
	public void HideProfilerWindow() {
		if(_profilerWindow != null) {
			RootWidget.Children.Remove(_profilerWindow);
			_profilerWindow = null;
		}
	}

	void InitializePythonScope() {
		_pythonScope = App.Scripts.CreateScope();
		_pythonScope.SetVariable("app", DynamicHelpers.GetPythonTypeFromType(typeof(App)));
		_pythonScope.SetVariable("edit", new Action<object>(OpenEditorWindow));
		_pythonScope.SetVariable("texview", new Action<Texture>(ViewTexture));
		_pythonScope.SetVariable("dev", this);

		_pythonCommandWriter = Logger.CreateLogInputWriter(LogTypes.ScriptInput);
		OnRegisterShellVariables?.Invoke(this);
	}

	/**
	* @brief Execute a python script command
	* @param command A python command to execute for the console
	*
	* This method has no return value. This will run a python script through Halfling's
	* @ref Halfling.Scripting.PythonRuntime, passing output along to the @ref Halfling.Logging.Logger.History
	* log history. It provides the console with variables `state`, `state.Variables`,
	* `app`, `dev`, `edit`, and `texview`. This allows scripts to access or modify
	* application behaviors, spawn new windows in the debug console, or directly visualize
	* in-game variables.
	* @see Halfling/Source/Halfling/Scripting/PythonRuntime.cs
	* @see Halfling/Source/Halfling/Scripting/ScriptVariables.cs
	*/
	public void ExecuteCommand(string command) {
		if(command == null)
			throw new ArgumentNullException(nameof(command));
		if(_pythonScope == null)
			InitializePythonScope();
		_pythonCommandWriter!.WriteLine($"> {command}");
		try {
			_pythonScope!.SetVariable("state", App.Director.PeekState());
			App.Scripts.ExecuteString(command, _pythonScope, SourceCodeKind.SingleStatement);
		}
		catch(Exception ex) {
			Logger.CreateLogInputWriter(LogTypes.ScriptOutputError).WriteLine(ex.Message);
		}
	}

	/**
	* @brief Set a variable in the developer tools scripting scope
	* @param variable The name of the variable to set
	*
	* This method has no return value. Sets a python scripting variable on the
	* developer tools console environment. This can be used to provide access
	* to variables in the application that don't fall under the provided
	* `state` or `state.Variables` environment from the GameState.
	*/
	public void SetScriptVariable(string variable, object value) {
		if(_pythonScope == null)
			InitializePythonScope();
		_pythonScope!.SetVariable(variable, value);
	}

	/**
	* @brief Draw something custom in debug overlay
	* @param drawCustomCallback An Action with custom drawing commands
	*
	* Draw something custom in the debug overlay for a `duration` of seconds.
	*/
	public void DrawCustomOverlay(Action drawCustomCallback, Time duration = default) {
		if(drawCustomCallback == null)
			throw new ArgumentNullException(nameof(drawCustomCallback));
		_debugDrawActions.Enqueue((duration, drawCustomCallback));
	}

	/**
	* @brief Draw a normal Rect in the debug overlay for `duration` seconds with `color` tint
	* @param rect A Rect to draw on screen
	* @param color The color of the rect
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Rect in the debug overlay for a `duration` of seconds.
	*/
	public void DrawRect(Rect rect, Color color, Time duration = default) =>
		DrawRect(rect, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration);

	/**
	* @brief Draw a normal Rect in the debug overlay for `duration` seconds with `color` tint
	* @param rect A Rect to draw on screen
	* @param color The color of the rect
	* @param objToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Rect in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawRect(Rect rect, Color color, Matrix objToViewportMatrix, Time duration = default) =>
		DrawRect(rect, color, () => objToViewportMatrix, duration);

	/**
	* @brief Draw a normal Rect in the debug overlay for `duration` seconds with `color` tint
	* @param rect A Rect to draw on screen
	* @param color The color of the rect
	* @param getObjToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Rect in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawRect(Rect rect, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default) =>
		_debugDrawActions.Enqueue((duration, () => {
			App.Graphics.Transform = getObjToViewportMatrix();
			App.Graphics.SetToMaterial(null);
			App.Graphics.Draw(new Seg(rect.LeftEdge, color));
			App.Graphics.Draw(new Seg(rect.TopEdge, color));
			App.Graphics.Draw(new Seg(rect.RightEdge, color));
			App.Graphics.Draw(new Seg(rect.BottomEdge, color));
		}));

	/**
	* @brief Draw a filled Rect in the debug overlay for `duration` seconds with `color` tint
	* @param rect A Rect to draw on screen
	* @param color The color of the rect
	* @param duration A duration for which to show the debug tool
	*
	* Draw a filled Rect in the debug overlay for a `duration` of seconds.
	*/
	public void DrawFilledRect(Rect rect, Color color, Time duration = default) =>
		DrawFilledRect(rect, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration);

	/**
	* @brief Draw a filled Rect in the debug overlay for `duration` seconds with `color` tint
	* @param rect A Rect to draw on screen
	* @param color The color of the rect
	* @param objToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a filled Rect in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawFilledRect(Rect rect, Color color, Matrix objToViewportMatrix, Time duration = default) =>
		DrawFilledRect(rect, color, () => objToViewportMatrix, duration);

	/**
	* @brief Draw a filled Rect in the debug overlay for `duration` seconds with `color` tint
	* @param rect A Rect to draw on screen
	* @param color The color of the rect
	* @param getObjToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a filled Rect in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawFilledRect(Rect rect, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default) =>
		_debugDrawActions.Enqueue((duration, () => {
			App.Graphics.Transform = getObjToViewportMatrix();
			App.Graphics.SetToMaterial(null);
			App.Graphics.Draw(new Quad(rect, color));
		}));

	/**
	* @brief Draw a line segment in debug overlay for `duration` seconds with `color` tint
	* @param segment A Segment in object space to draw on screen
	* @param color The color of the line segment
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Segment in the debug overlay for a `duration` of seconds.
	*/
	public void DrawLine(Segment segment, Color color, Time duration = default) =>
		DrawLine(segment, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration);

	/**
	* @brief Draw a line segment in debug overlay for `duration` seconds with `color` tint
	* @param segment A Segment in object space to draw on screen
	* @param color The color of the line segment
	* @param objToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Segment in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawLine(Segment segment, Color color, Matrix objToViewportMatrix, Time duration = default) =>
		DrawLine(segment, color, () => objToViewportMatrix, duration);

	/**
	* @brief Draw a line segment in debug overlay for `duration` seconds with `color` tint
	* @param segment A Segment in object space to draw on screen
	* @param color The color of the line segment
	* @param getObjToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Segment in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawLine(Segment segment, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default) =>
		_debugDrawActions.Enqueue((duration, () => {
			App.Graphics.Transform = getObjToViewportMatrix();
			App.Graphics.SetToMaterial(null);
			App.Graphics.Draw(new Seg(segment, color));
		}));

	/**
	* @brief Draw a circle in debug overlay for `duration` seconds with `color` tint
	* @param circle A Circle in object space to draw on screen
	* @param color The color of the circle
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Circle in the debug overlay for a `duration` of seconds.
	*/
	public void DrawCircle(Circle circle, Color color, Time duration = default, int sides = 32) =>
		DrawCircle(circle, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration, sides);

	/**
	* @brief Draw a circle in debug overlay for `duration` seconds with `color` tint
	* @param circle A Circle in object space to draw on screen
	* @param color The color of the circle
	* @param objToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Circle in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawCircle(Circle circle, Color color, Matrix objToViewportMatrix, Time duration = default, int sides = 32)
		=> DrawCircle(circle, color, () => objToViewportMatrix, duration, sides);

	/**
	* @brief Draw a circle in debug overlay for `duration` seconds with `color` tint
	* @param circle A Circle in object space to draw on screen
	* @param color The color of the circle
	* @param getObjToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a Circle in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawCircle(Circle circle, Color color, Func<Matrix> getObjToViewportMatrix, 
		Time duration = default, int sides = 32
	) => _debugDrawActions.Enqueue((duration, () => {
			App.Graphics.Transform = getObjToViewportMatrix();
			App.Graphics.SetToMaterial(null);
			var arc = (Angle)((float)Angle.ThreeSixty / sides);
			for(int i = 0; i < sides; i++) {
				var p0 = circle.Center + Vector2D.FromAngle(i * (float)arc) * circle.Radius;
				var p1 = circle.Center + Vector2D.FromAngle((i + 1) * (float)arc) * circle.Radius;
				App.Graphics.Draw(new Seg(new Segment(p0, p1), color));
			}
		}));

	/**
	* @brief Draw a filled circle in debug overlay for `duration` seconds with `color` tint
	* @param circle A Circle in object space to draw on screen
	* @param color The color of the circle
	* @param duration A duration for which to show the debug tool
	*
	* Draw a filled Circle in the debug overlay for a `duration` of seconds.
	*/
	public void DrawFilledCircle(Circle circle, Color color, Time duration = default, int sides = 32) =>
		DrawFilledCircle(circle, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration, sides);

	/**
	* @brief Draw a filled circle in debug overlay for `duration` seconds with `color` tint
	* @param circle A Circle in object space to draw on screen
	* @param color The color of the circle
	* @param objToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a filled Circle in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawFilledCircle(Circle circle, Color color, Matrix objToViewportMatrix, Time duration = default, int sides = 32) =>
		DrawFilledCircle(circle, color, () => objToViewportMatrix, duration, sides);

	/**
	* @brief Draw a filled circle in debug overlay for `duration` seconds with `color` tint
	* @param circle A Circle in object space to draw on screen
	* @param color The color of the circle
	* @param getObjToViewportMatrix A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw a filled Circle in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawFilledCircle(Circle circle, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default, int sides = 32) =>
		_debugDrawActions.Enqueue((duration, () => {
			App.Graphics.Transform = getObjToViewportMatrix();
			App.Graphics.SetToMaterial(null);
			var arc = (Angle)((float)Angle.ThreeSixty / sides);
			for(int i = 0; i < sides; i++) {
				var p0 = circle.Center + Vector2D.FromAngle(i * (float)arc) * circle.Radius;
				var p1 = circle.Center + Vector2D.FromAngle((i + 1) * (float)arc) * circle.Radius;
				App.Graphics.Draw(new Tri(circle.Center, p0, p1, color));
			}
		}));

	/**
	* @brief Draw text in debug overlay
	* @param text A string of text to draw
	* @param loc The location of the text to draw
	* @param color The color of the desired text
	* @param duration A duration for which to show the debug tool
	*
	* Draw text in the debug overlay for a `duration` of seconds.
	*/
	public void DrawText(string text, Vector2D loc, Color color, Time duration = default) 
		=> _debugDrawActions.Enqueue((duration, () => {
			App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics);
			DynamicFont.Default.DrawText(
				App.Graphics, text, loc, color, new Color(0, 0, 0, 0.5f), 16, FontStyle.Regular
			);
		}));

	/**
	* @brief Draw text in debug overlay
	* @param text A string of text to draw
	* @param loc The location of the text to draw
	* @param color The color of the desired text
	* @param objToViewport A custom SceneGraph->Viewport transform to apply
	* @param duration A duration for which to show the debug tool
	*
	* Draw text in the debug overlay for a `duration` of seconds, using a custom object space
	* to viewport MatrixProj transform to draw with.
	*/
	public void DrawText(string text, Vector2D loc, Color color, Matrix objToViewport, Time duration = default) {
		var matrix = Matrix.ProjectionOrthographic(App.Graphics).Invert() * objToViewport;
		Vector2D p = matrix.TransformPoint(loc, true);
		DrawText(text, p, color, duration);
	}

	/**
	* @brief Queue text to be shown on the screen by @ref DeveloperTools for a given frame
	* @param text A string of text to present on the screen
	*
	* This method has no return value. This puts text at the top-left hand corner of
	* the screen for a given frame duration. The most useful thing about this tool
	* is that it lets you get information from your code ASAP without having to mess around
	* with @ref Logger log messages.
	*/
	public void Print(string text) {
		lock(_debugPrintText)
			_debugPrintText.AppendLine(text);
	}

	void OnMenuBarGui(QuickGui gui) {
		foreach(var callback in _debugMenuCallbacks)
			callback(gui);
		using(gui.MenuCategory("Console", QuickWidgetModifiers.Dock(DockMode.Right))) {
			using(
				gui.LayoutRegion(
					LayoutAlgorithms.StretchLeftToRight,
					QuickWidgetModifiers.DisableAutoHeight,
					QuickWidgetModifiers.Height(28.0f),
					QuickWidgetModifiers.AutoWidth,
					QuickWidgetModifiers.MinAutoWidth(250.0f),
					QuickWidgetModifiers.MaxAutoWidth(250.0f)
				)
			) {
				gui.Label(" Log History: ", QuickWidgetModifiers.PercentileWidth(60.0f), QuickWidgetModifiers.TextAlignLeft);
				Logger.History.MaxLogEntries = (int)Mathx.Max(1, gui.UInt32EditField(
                    (uint)Logger.History.MaxLogEntries,
                    QuickWidgetModifiers.PercentileWidth(40f)
                ));
			}
			using(
				gui.LayoutRegion(
					LayoutAlgorithms.StretchLeftToRight, 
					QuickWidgetModifiers.DisableAutoHeight, 
					QuickWidgetModifiers.Height(28.0f), 
					QuickWidgetModifiers.AutoWidth, 
					QuickWidgetModifiers.MinAutoWidth(250.0f), 
					QuickWidgetModifiers.MaxAutoWidth(250.0f)
				)
			) {
				gui.Label(" Command History: ", QuickWidgetModifiers.PercentileWidth(60.0f), QuickWidgetModifiers.TextAlignLeft);
				_console.MaxCommandHistory = (int)gui.UInt32EditField(
					(uint)_console.MaxCommandHistory,
					QuickWidgetModifiers.PercentileWidth(40f)
				);
			}
			if(gui.MenuItem("Clear Log"))
				Logger.History.Clear();
			if(gui.MenuItem("Clear Commands"))
				_console.ClearCommandHistory();
		}
	}

	protected override void Input(StateMethodInvoker inputParent) {
		base.Input(inputParent);
		if(App.Keyboard.HotkeyPressed(Key.ViControl, Key.ViTildeBacktick)) {
			if(IsShowing)
				HideConsole();
			else
				ShowConsole();
		}
		if(!Reacted)
			inputParent();
    }

    protected override void Draw(StateMethodInvoker drawParent) {
		drawParent();

		// Process each debug queue entry. For original debug queue entries, or entries with a
		// time remaining greater than 0 seconds, process them. If they still have time remaining,
		// push them to a temp queue. Once all of the debug draw entries have been processed,
		// return the still valid entries back to the debug queue.
		using(var expiredQueue = TempQueue<(Time time, Action action)>.Alloc()) {
			while(_debugDrawActions.TryDequeue(out var entry)) {
				using(App.Graphics.PushTransform())
					entry.action();
				var timeRemaining = entry.time - App.Clock.DeltaTime;
				if(timeRemaining > 0.0f)
					expiredQueue.Enqueue((timeRemaining, entry.action));
			}
			while(expiredQueue.Count > 0)
				_debugDrawActions.Enqueue(expiredQueue.Dequeue());
		}

		string printText;
		lock(_debugPrintText) {
			printText = _debugPrintText.ToString();
			_debugPrintText.Clear();
		}
		DynamicFont.Default.DrawText(
			App.Graphics,
			printText,
			Vector2D.Zero,
			Color.Red,
			Color.Black,
			(int)(16.0f * GlobalUIScale),
			FontStyle.Regular,
			0.0f,
			true
		);
		
		base.Draw(drawParent);
	}

	protected override void Update(StateMethodInvoker updateParent) {
		updateParent();
		base.Update(updateParent);
	}

	protected override string GetDebugText(DebugTextInvoker getParentDebugText) => getParentDebugText();
}
