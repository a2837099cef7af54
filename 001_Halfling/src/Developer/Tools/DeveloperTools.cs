/*
 * Provides an in-game developer overlay: a drop-down console window running Python commands, a
 * menu bar, editor, texture and profiler windows, and timed debug drawing. The constructor builds
 * a hidden top window whose title bar is filled each pass by OnMenuBarGui and whose ScriptConsole
 * sends typed lines to ExecuteCommand. That method creates the Python scope lazily on first use.
 * The Draw* helpers only enqueue closures into a concurrent queue; Draw drains that queue every
 * frame, runs each closure, and re-enqueues those with time left. Print text builds up between
 * frames and is drawn and cleared in Draw, while Input, Draw and Update pause the profiler around
 * this object's own work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Halfling.Application;
using Halfling.Developer.Editing;
using Halfling.Developer.Profiling;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Input;
using Halfling.IO;
using Halfling.Logging;
using Halfling.Pooling;
using Microsoft.Scripting.Hosting;
using System.Text;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;
using IronPython.Runtime.Types;

namespace Halfling.Developer
{
	/// <summary>
	/// Tools for debugging in development.
	/// </summary>
	public class DeveloperTools : GuiRoot
	{
		/// <summary>
		/// Raised once, from InitializePythonScope, after the built-in variables are set, so
		/// handlers can add or replace shell variables; handlers attached after the first command
		/// never run for that scope.
		/// </summary>
		public event Action<DeveloperTools> OnRegisterShellVariables;

		/// <summary>
		/// Reflects only the top window's own active flag, which ShowConsole and HideConsole set.
		/// </summary>
		public bool IsShowing => _topWindow.SelfActive;

		public DeveloperTools() : base( null, true )
		{
			AutoClear = false;
			// The window spans the top of the screen and starts hidden. Its height comes from the
			// saved preference, falling back to 30 when preferences are absent. Dragging and
			// raising are disabled, and resizing cannot go below a height of 30.
			_topWindow = new WindowBox() {
				// Size and position
				AnchorRect = AnchorPresets.TopStretch,
				Height = App.Preferences?.Get<float>( "Developer.ConsoleHeight", 30 ) ?? 30,
				SelfActive = false,

				// Nine slice
				NineSlice = {
					Flags = NineSliceFlags.Bottom | NineSliceFlags.Center
				},

				// Title
				TitleBox = {
					Height = 24,
					Children = { LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight },
				},

				// Components
				DragController = { SelfActive = false },
				ResizeController = { MinSize = new Vector2D( 0, 30 ) },
				TitleLabel = { SelfActive = false },
				RaiseController = { SelfActive = false },
			};

			// Use menu bar nine slices
			_topWindow.TitleBox.NineSlice.CopySettingsFrom( MenuBar.Default.NineSlice );

			// Sub-window
			AddChild( _topWindow );

			// Record the console height preference changing
			_topWindow.ResizeController.EdgeDragEnded += ( a, b ) => App.Preferences?.Set( "Developer.ConsoleHeight", _topWindow.Height );

			// Create the menu bar
			var qwm = new QuickWidgetManager( OnMenuBarGui, _topWindow.TitleBox );
			// The menu bar has no fixed widgets; the QuickWidgetManager rebuilds it from
			// OnMenuBarGui on each pass.
			_topWindow.TitleBox.Components.Add( qwm );

			// Create the console
			_console = new ScriptConsole( Logger.History, ExecuteCommand ) {
				AnchorRect = AnchorPresets.Fill,
				NineSlice = { Flags = NineSliceFlags.Center }
			};

			// Add the console
			_topWindow.AddChild( _console );
		}

		/// <summary>
		/// Showing only reactivates the existing window, so console contents and height persist
		/// between toggles.
		/// </summary>
		public void ShowConsole()
		{
			_topWindow.SelfActive = true;
		}
		public void HideConsole()
		{
			_topWindow.SelfActive = false;
		}

		/// <summary>
		/// Callbacks run in the order added on every menu bar pass; the list allows duplicates, so
		/// adding the same callback twice draws its menus twice.
		/// </summary>
		public void AddDebugMenus( QuickGuiCallback onQuickGui )
		{
			if( onQuickGui == null )
				throw new ArgumentNullException( nameof( onQuickGui ) );

			_debugMenuCallbacks.Add( onQuickGui );
		}
		/// <summary>
		/// Removes one matching entry; removing a callback that was never added does nothing.
		/// </summary>
		public void RemoveDebugMenus( QuickGuiCallback onQuickGui )
		{
			if( onQuickGui == null )
				throw new ArgumentNullException( nameof( onQuickGui ) );

			_debugMenuCallbacks.Remove( onQuickGui );
		}

		/// <summary>
		/// The window opens at the current UI mouse position and removes itself from RootWidget
		/// when its close button is clicked.
		/// </summary>
		public void OpenEditorWindow( object obj )
		{
			var qwb = _ef.CreateEditorWindow( obj, null, null, null );
			qwb.Location = UIMouseLocation;
			RootWidget.AddChild( qwb );
			qwb.CloseButton.Clicked += ( a, b ) => RootWidget.Children.Remove( qwb );
		}
		/// <summary>
		/// The title falls back to "Texture" when the texture has no file path. The image fills the
		/// window and keeps its aspect ratio.
		/// </summary>
		public void ViewTexture( Texture tex )
		{
			if( tex == null )
				throw new ArgumentNullException( nameof( tex ) );

			// Create preview window
			var previewWindow = new WindowBox() {
				Rect = new Geometry.Rect( 100, 100, 200, 200 ),
				TitleText = tex.CreateParams.FilePath ?? "Texture",
			};

			// Set image to fill the window and be auto sized
			var image = new Image( tex ) {
				AnchorRect = AnchorPresets.Fill,
				Sprite = { ScaleMode = SpriteScaleMode.FitMaintainAspect }
			};

			// Add as child
			previewWindow.AddChild( image );
			AddChild( previewWindow );
			previewWindow.CloseButton.Clicked += ( sender, e ) => RootWidget.Children.Remove( previewWindow );
		}
		/// <summary>
		/// Does nothing if a profiler window already exists, so at most one is open at a time.
		/// </summary>
		public void ShowProfilerWindow()
		{
			if( _profilerWindow != null )
				return;

			_profilerWindow = new ProfilerWindow() {
				Location = new Vector2D( 200, 200 ),
			};

			// Add as child
			AddChild( _profilerWindow );
			_profilerWindow.CloseButton.Clicked += ( sender, e ) => HideProfilerWindow();
		}
		/// <summary>
		/// Clearing the field lets the next ShowProfilerWindow create a fresh window.
		/// </summary>
		public void HideProfilerWindow()
		{
			if( _profilerWindow != null ) {
				RootWidget.Children.Remove( _profilerWindow );
				_profilerWindow = null;
			}
		}

		/// <summary>
		/// Echoes the command with a "&gt; " prefix before running it. "state" is rebound to the
		/// director's current state on each call, so scripts always see the latest one. Any
		/// exception is caught and only its message is logged as script error output, so a failing
		/// command never reaches the caller.
		/// </summary>
		public void ExecuteCommand( string command )
		{
			if( command == null )
				throw new ArgumentNullException( nameof( command ) );

			// Check for null
			if( _pythonScope == null )
				InitializePythonScope();

			_pythonCommandWriter.WriteLine( "> " + command );

			try {
				_pythonScope.SetVariable( "state", App.Director.PeekState() );
				App.Scripts.ExecuteString( command, _pythonScope, Microsoft.Scripting.SourceCodeKind.SingleStatement );
			} catch( Exception ex ) {
				Logger.CreateLogInputWriter( LogTypes.ScriptOutputError ).WriteLine( ex.Message );
			}
		}
		/// <summary>
		/// Only works after the scope exists, that is after the first ExecuteCommand or from inside
		/// an OnRegisterShellVariables handler.
		/// </summary>
		public void SetScriptVariable( string variable, object value )
		{
			_pythonScope.SetVariable( variable, value );
		}

		/// <summary>
		/// With the default zero duration the callback draws exactly once: in Draw, 0 minus the
		/// frame delta is negative, so it is not re-enqueued.
		/// </summary>
		public void DrawCustomOverlay( Action drawCustomCallback, Time duration = default )
		{
			if( drawCustomCallback == null )
				throw new ArgumentNullException( nameof( drawCustomCallback ) );

			_debugDrawActions.Enqueue( (duration, drawCustomCallback) );
		}
		/// <summary>
		/// The default overloads build the screen-space orthographic projection inside the lambda,
		/// so it is taken at draw time.
		/// </summary>
		public void DrawRect( Rect rect, Color color, Time duration = default )
		{
			DrawRect( rect, color, () => Matrix.ProjectionOrthographic( App.Graphics, 1 ), duration );
		}
		/// <summary>
		/// The given matrix is captured as it is now and reused on every frame the draw lasts.
		/// </summary>
		public void DrawRect( Rect rect, Color color, Matrix objToViewportMatrix, Time duration = default )
		{
			DrawRect( rect, color, () => objToViewportMatrix, duration );
		}
		/// <summary>
		/// The matrix getter runs each time the action draws, not when it is enqueued. The outline
		/// is drawn as four separate edge segments.
		/// </summary>
		public void DrawRect( Rect rect, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default )
		{
			_debugDrawActions.Enqueue( (duration, () => {
				App.Graphics.Transform = getObjToViewportMatrix();
				App.Graphics.SetToMaterial( null );
				App.Graphics.Draw( new Seg( rect.LeftEdge, color ) );
				App.Graphics.Draw( new Seg( rect.TopEdge, color ) );
				App.Graphics.Draw( new Seg( rect.RightEdge, color ) );
				App.Graphics.Draw( new Seg( rect.BottomEdge, color ) );
			}) );
		}
		public void DrawFilledRect( Rect rect, Color color, Time duration = default )
		{
			DrawFilledRect( rect, color, () => Matrix.ProjectionOrthographic( App.Graphics, 1 ), duration );
		}
		public void DrawFilledRect( Rect rect, Color color, Matrix objToViewportMatrix, Time duration = default )
		{
			DrawFilledRect( rect, color, () => objToViewportMatrix, duration );
		}
		public void DrawFilledRect( Rect rect, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default )
		{
			_debugDrawActions.Enqueue( (duration, () => {
				App.Graphics.Transform = getObjToViewportMatrix();
				App.Graphics.SetToMaterial( null );
				App.Graphics.Draw( new Quad( rect, color ) );
			}) );
		}
		public void DrawLine( Segment segment, Color color, Time duration = default )
		{
			DrawLine( segment, color, () => Matrix.ProjectionOrthographic( App.Graphics, 1 ), duration );
		}
		public void DrawLine( Segment segment, Color color, Matrix objToViewportMatrix, Time duration = default )
		{
			DrawLine( segment, color, () => objToViewportMatrix, duration );
		}
		public void DrawLine( Segment segment, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default )
		{
			_debugDrawActions.Enqueue( (duration, () => {
				App.Graphics.Transform = getObjToViewportMatrix();
				App.Graphics.SetToMaterial( null );
				App.Graphics.Draw( new Seg( segment, color ) );
			}) );
		}
		/// <summary>
		/// Approximates the circle outline with the given number of straight segments.
		/// </summary>
		public void DrawCircle( Circle circle, Color color, Time duration = default, int sides = 32 )
		{
			DrawCircle( circle, color, () => Matrix.ProjectionOrthographic( App.Graphics, 1 ), duration, sides );
		}
		public void DrawCircle( Circle circle, Color color, Matrix objToViewportMatrix, Time duration = default, int sides = 32 )
		{
			DrawCircle( circle, color, () => objToViewportMatrix, duration, sides );
		}
		public void DrawCircle( Circle circle, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default, int sides = 32 )
		{
			_debugDrawActions.Enqueue( (duration, () => {
				App.Graphics.Transform = getObjToViewportMatrix();
				App.Graphics.SetToMaterial( null );
				// With 32 sides the step is 360/32 = 11.25 degrees. The last segment ends at sides
				// × step = 360 degrees, which closes the loop at the start point. With zero or
				// fewer sides the loop does not run.
				var angStep = Angle.ThreeSixty / (float)sides;
				for( int i = 0; i < sides; ++i ) {
					var pt0 = circle.Center + ( Vector2D.FromAngle( i * (float)angStep ) * circle.Radius );
					var pt1 = circle.Center + ( Vector2D.FromAngle( ( i + 1 ) * (float)angStep ) * circle.Radius );
					App.Graphics.Draw( new Seg( new Segment( pt0, pt1 ), color ) );
				}
			}) );
		}
		public void DrawFilledCircle( Circle circle, Color color, Time duration = default, int sides = 32 )
		{
			DrawFilledCircle( circle, color, () => Matrix.ProjectionOrthographic( App.Graphics, 1 ), duration, sides );
		}
		public void DrawFilledCircle( Circle circle, Color color, Matrix objToViewportMatrix, Time duration = default, int sides = 32 )
		{
			DrawFilledCircle( circle, color, () => objToViewportMatrix, duration, sides );
		}
		/// <summary>
		/// Fills the circle as a fan of triangles, each running from the center to two neighbouring
		/// rim points.
		/// </summary>
		public void DrawFilledCircle( Circle circle, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default, int sides = 32 )
		{
			_debugDrawActions.Enqueue( (duration, () => {
				App.Graphics.Transform = getObjToViewportMatrix();
				App.Graphics.SetToMaterial( null );
				var angStep = Angle.ThreeSixty / (float)sides;
				for( int i = 0; i < sides; ++i ) {
					var pt0 = circle.Center + ( Vector2D.FromAngle( i * (float)angStep ) * circle.Radius );
					var pt1 = circle.Center + ( Vector2D.FromAngle( ( i + 1 ) * (float)angStep ) * circle.Radius );
					App.Graphics.Draw( new Tri( circle.Center, pt0, pt1, color ) );
				}
			}) );
		}
		/// <summary>
		/// Always drawn in screen orthographic space at size 16, on a half-transparent black
		/// background.
		/// </summary>
		public void DrawText( string text, Vector2D loc, Color color, Time duration = default )
		{
			_debugDrawActions.Enqueue( (duration, () => {
				App.Graphics.Transform = Matrix.ProjectionOrthographic( App.Graphics, 1 );
				DynamicFont.Default.DrawText( App.Graphics, text, loc, color, new Color( 0, 0, 0, 1 / 2f ), 16, FontStyle.Regular, 0, false );
			}) );
		}
		/// <summary>
		/// Converts loc out of objToViewport space into the screen space the other overload uses.
		/// The projection is taken now, at call time, not when the text is drawn.
		/// </summary>
		public void DrawText( string text, Vector2D loc, Color color, Matrix objToViewport, Time duration = default )
		{
			Vector2D loc2;
			var invV = Matrix.ProjectionOrthographic( App.Graphics, 1 );
			invV = invV.Invert() * objToViewport;
			loc2 = invV.TransformPoint( loc, true );
			DrawText( text, loc2, color, duration );
		}

		/// <summary>
		/// Lines pile up until the next Draw, which shows and then clears them, so text meant to
		/// stay visible must be printed again each frame.
		/// </summary>
		public void Print( string text )
		{
			_debugPrintText.AppendLine( text );
		}

		/// <summary>
		/// Binds the App type and the edit, texview and dev shell names, and creates the command
		/// echo writer that ExecuteCommand depends on.
		/// </summary>
		private void InitializePythonScope()
		{
			// Create the python scope and built-ins
			_pythonScope = App.Scripts.CreateScope();

			// Custom scope variables
			_pythonScope.SetVariable( "app", DynamicHelpers.GetPythonTypeFromType( typeof( App ) ) );
			_pythonScope.SetVariable( "edit", new Action<object>( OpenEditorWindow ) );
			_pythonScope.SetVariable( "texview", new Action<Texture>( ViewTexture ) );
			_pythonScope.SetVariable( "dev", this );

			// Create the input stream
			_pythonCommandWriter = Logger.CreateLogInputWriter( LogTypes.ScriptInput );

			// Call custom python items callback
			OnRegisterShellVariables?.Invoke( this );
		}

		/// <summary>
		/// User menus are drawn first, then the built-in Console category docked to the right.
		/// </summary>
		private void OnMenuBarGui( QuickGui gui )
		{
			// Draw user created menus
			foreach( var c in _debugMenuCallbacks )
				c( gui );

			// Console menus
			using( gui.MenuCategory( "Console", QuickWidgetModifiers.Dock( DockMode.Right ) ) ) {
				using( gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight,
					QuickWidgetModifiers.DisableAutoHeight,
					QuickWidgetModifiers.Height( 28 ),
					QuickWidgetModifiers.AutoWidth,
					QuickWidgetModifiers.MinAutoWidth( 250 ),
					QuickWidgetModifiers.MaxAutoWidth( 250 ) ) ) {
					gui.Label( " Log History: ", QuickWidgetModifiers.PercentileWidth( 60 ), QuickWidgetModifiers.TextAlignLeft );
					// The edited log limit is clamped to at least 1 before being stored.
					Logger.History.MaxLogEntries = (int)Mathx.Max( 1u, gui.UInt32EditField( (uint)Logger.History.MaxLogEntries, QuickWidgetModifiers.PercentileWidth( 40 ) ) );
				}
				using( gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight,
					   QuickWidgetModifiers.DisableAutoHeight,
					   QuickWidgetModifiers.Height( 28 ),
					   QuickWidgetModifiers.AutoWidth,
					   QuickWidgetModifiers.MinAutoWidth( 250 ),
					   QuickWidgetModifiers.MaxAutoWidth( 250 ) ) ) {
					gui.Label( " Command History: ", QuickWidgetModifiers.PercentileWidth( 60 ), QuickWidgetModifiers.TextAlignLeft );
					// The command history limit is stored as typed, so zero is accepted.
					_console.MaxCommandHistory = (int)gui.UInt32EditField( (uint)_console.MaxCommandHistory, QuickWidgetModifiers.PercentileWidth( 40 ) );
				}
				if( gui.MenuItem( "Clear Log" ) )
					Logger.History.Clear();

				if( gui.MenuItem( "Clear Commands" ) )
					_console.ClearCommandHistory();
			}
		}

		/// <summary>
		/// Profiling is paused so the developer tools' own input handling is not measured.
		/// Ctrl+tilde toggles the console and Ctrl+tilde+P toggles the profiler window.
		/// </summary>
		protected override void Input( StateMethodInvoker inputParent )
		{
			Profiler.PauseProfiling();
			base.Input( inputParent );

			// Toggle console
			if( App.Keyboard.HotkeyPressed( Key.ViControl, Key.ViTildeBacktick, true ) ) {
				if( IsShowing )
					HideConsole();
				else
					ShowConsole();
			}

			// Toggle profiler
			if( App.Keyboard.HotkeyPressed( Key.ViControl, Key.ViTildeBacktick, Key.ViP, true ) ) {
				if( _profilerWindow != null )
					HideProfilerWindow();
				else
					ShowProfilerWindow();
			}

			Profiler.ResumeProfiling();
			// Input reaches the parent only when this root did not react to it.
			if( !Reacted )
				inputParent();
		}
		/// <summary>
		/// Order matters: the parent draws first, then the debug overlays and print text on top of
		/// it, and finally this root's UI over everything.
		/// </summary>
		protected override void Draw( StateMethodInvoker drawParent )
		{
			// Call parent draw method
			drawParent();

			// Pause profiling
			Profiler.PauseProfiling();

			// Draw debug overlays
			using( var nextFrameDraws = TempQueue<(Time, Action)>.Alloc() ) {
				// Expired items are held in a temporary queue instead of being put straight back,
				// otherwise the loop would dequeue them again and never end. For example, a 2 s
				// draw at a 0.016 s delta comes back with 1.984 s left.
				while( _debugDrawActions.TryDequeue( out var t ) ) {
					// Each action sets its own transform, so pushing one restores the previous
					// transform after every action.
					using( App.Graphics.PushTransform() )
						t.Item2();

					// Continue on next frame if there is still time
					var delta = t.Item1 - App.Clock.DeltaTime;
					if( delta > 0 )
						nextFrameDraws.Enqueue( (delta, t.Item2) );
				}

				// Re-enqueue long-running debug draws
				while( nextFrameDraws.Count > 0 )
					_debugDrawActions.Enqueue( nextFrameDraws.Dequeue() );
			}

			// Draw debug print text
			DynamicFont.Default.DrawText(
				App.Graphics,
				_debugPrintText.ToString(),
				Vector2D.Zero,
				Color.Red,
				Color.Black,
				(int)( 16 * GlobalUIScale ),
				FontStyle.Regular,
				0,
				true );
			// Clearing after each draw makes printed text last one frame.
			_debugPrintText.Clear();

			// Draw UI on top of overlay stuff
			base.Draw( drawParent );

			// Resume profiling
			Profiler.ResumeProfiling();
		}
		/// <summary>
		/// The parent updates first; this root's own update then runs outside profiling.
		/// </summary>
		protected override void Update( StateMethodInvoker updateParent )
		{
			// Call parent update method
			updateParent();

			// Update self without profiling
			Profiler.PauseProfiling();
			base.Update( updateParent );
			Profiler.ResumeProfiling();
		}
		/// <summary>
		/// Adds no text of its own and returns the parent's debug text unchanged.
		/// </summary>
		protected override string GetDebugText( DebugTextInvoker getParentDebugText )
		{
			return getParentDebugText();
		}

		/// <summary>
		/// The window containing the console.
		/// </summary>
		private readonly WindowBox _topWindow;
		/// <summary>
		/// The console.
		/// </summary>
		private readonly ScriptConsole _console;
		/// <summary>
		/// The editor factory used when opening new editors.
		/// </summary>
		private readonly EditorFactory _ef = new EditorFactory() { AllowPopouts = true };
		/// <summary>
		/// Callbacks which add user created menus to the menu bar.
		/// </summary>
		private readonly List<QuickGuiCallback> _debugMenuCallbacks = new List<QuickGuiCallback>();
		/// <summary>
		/// GUI representing the current profiling session.
		/// </summary>
		private ProfilerWindow _profilerWindow;
		/// <summary>
		/// Debug actions to invoke each graphical update.
		/// </summary>
		private readonly ConcurrentQueue<(Time, Action)> _debugDrawActions = new ConcurrentQueue<(Time, Action)>();

		/// <summary>
		/// Debug text to show each update.
		/// </summary>
		private readonly StringBuilder _debugPrintText = new StringBuilder();

		/// <summary>
		/// The script environment.
		/// </summary>
		private ScriptScope _pythonScope;
		/// <summary>
		/// Stream which writes input strings to stream.
		/// </summary>
		private LogInputWriter _pythonCommandWriter;
	}
}
