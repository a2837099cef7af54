using System;
using System.Collections.Generic;
using Halfling.Async;
using Halfling.Gui;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Widgets.Combos;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.Logging;
using Halfling.Geometry;

namespace Halfling.Developer
{
	public class ScriptConsole : ScrollBox
	{
		public int MaxCommandHistory
		{
			get { return p_maxCommandHistory; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value");
				p_maxCommandHistory = value;
				ExpireCommandHistory();
			}
		}


		public ScriptConsole(IDataSource<LogEntry> logDataSource, Action<string> onSubmit)
		{
			if (logDataSource == null)
				throw new ArgumentNullException("logDataSource");
			if (onSubmit == null)
				throw new ArgumentNullException("onSubmit");

			_onSubmit = onSubmit;

			// Configure appearance.
			NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.8f);
			Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			Children.BorderPadding = new Borders(2);
			ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
			ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
			HorizontalScrollBar.SelfActive = false;

			// Keep scrolled at end as new labels are added.
			Children.ChildAdded += (a, b) => KeepScrolledToEnd();
			LocalRectSizeChanged += (a, b) => KeepScrolledToEnd();
			Activated += (a, b) => KeepScrolledToEnd();

			// Bind the list of labels to the LogEntry's in the DataSource.
			Children.BindToData(logDataSource, CreateLabelForLogEntry, null);

			// Widget: Submit Frame
			var submitFrame = new LayoutBox();
			submitFrame.Height = 24;
			submitFrame.DockMode = DockMode.Bottom;
			submitFrame.NineSlice.Flags = NineSliceFlags.None;
			DockedChildren.Insert(0, submitFrame);

			// Widget: Script Submit Text Area
			_scriptEntryField = new TextEditField(TextEditField.Style.SingleLine);
			_scriptEntryField.AnchorRect = AnchorPresets.Fill;
			submitFrame.AddChild(_scriptEntryField);

			// Widget: Submit Button
			_submitBtn = new Button();
			_submitBtn.Text = "Submit";
			_submitBtn.DockMode = DockMode.Right;
			_submitBtn.Width = 60;
			submitFrame.DockedChildren.Add(_submitBtn);
			_submitBtn.Clicked += OnSubmit;

			// Widget: Command History Menu
			var historyMenu = new ContextMenu();
			var quickWM = new QuickWidgetManager(OnHistoryGui, historyMenu);
			historyMenu.Components.Add(quickWM);

			// Widget: Command History Dropdown
			{
				var historyBtn = new Button();
				historyBtn.Text = "↓";
				historyBtn.Width = 20;
				historyBtn.DockMode = DockMode.Left;
				submitFrame.DockedChildren.Add(historyBtn);
				historyBtn.Clicked += (a, b) =>
					historyMenu.ShowNear(Root, historyBtn.ScreenRect, Corner.BottomLeft, Corner.TopLeft);
			}

			// Callbacks.
			AfterFrameInput += HandleInput;
			Activated += OnActivated;
		}

		public void ClearCommandHistory()
		{
			_commandHistory.Clear();
			_curCommand = null;
		}


		private void OnActivated(object sender, EventArgs e)
		{
			_scriptEntryField.FocusController.RequestFocus();
		}

		private void HandleInput(object sender, EventArgs e)
		{
			// Actions below rely on us being active.
			if (!IsActive)
				return;

			// Update active state of the submit button.
			_submitBtn.SelfInputActive = _scriptEntryField.Text.Length > 0;

			if (_scriptEntryField.FocusController.IsFocused)
			{
				// Pressed submit?
				if (App.Keyboard.HotkeyPressed(Key.ViEnter, isEvent: true))
					OnSubmit(null, null);

				// Pressed up?
				if (App.Keyboard.HotkeyPressed(Key.ViUpArrow, isEvent: true))
				{
					// Go to previous history entry.
					var newNode = _curCommand != null ? _curCommand.Previous : _commandHistory.Last;
					if (newNode != null)
					{
						_curCommand = newNode;
						_scriptEntryField.Text = _curCommand.Value;
						_scriptEntryField.TextSelection.PutCaretAtEndOfText();
					}
				}

				// Pressed down?
				else if (App.Keyboard.HotkeyPressed(Key.ViDownArrow, isEvent: true))
				{
					// Go to next history entry.
					var newNode = _curCommand?.Next;
					_curCommand = newNode;
					_scriptEntryField.Text = _curCommand?.Value ?? "";
					_scriptEntryField.TextSelection.PutCaretAtEndOfText();
				}
			}
		}

		private void OnHistoryGui(QuickGui gui)
		{
			if (_commandHistory.Count > 0)
			{
				// The most recent history entries appear towards the top.
				for (var node = _commandHistory.Last; node != null; node = node.Previous)
				{
					if (gui.MenuItem(node.Value))
					{
						// Populate the command-entry window with this history command.
						_scriptEntryField.Text = node.Value;
						_curCommand = node;

						// Activate command-entry window.
						_scriptEntryField.FocusController.RequestFocus();
						_scriptEntryField.TextSelection.PutCaretAtEndOfText();
					}
				}
			}
			else
			{
				// Show empty command history message.
				gui.Label("No command history.", QuickWidgetModifiers.AutoWidth);
			}
		}

		private void OnSubmit(object sender, EventArgs e)
		{
			string script = _scriptEntryField.Text;
			if (script.Length > 0)
			{
				// Add to the command history.
				if (script != _commandHistory.Last?.Value) // just in case the same submit command happens twice in a row.
				{
					_commandHistory.AddLast(script);
					ExpireCommandHistory();
				}
				_curCommand = null;

				// Call the submit callback.
				_onSubmit(script);

				// Clear script input field.
				_scriptEntryField.Text = "";
			}
		}

		private void ExpireCommandHistory()
		{
			// At this point we're safe to assume that the _curCommand is inside _commandHistory
			// or is null. Below, we want to ensure the latter in the case that the _curCommand
			// is expired.

			while (_commandHistory.Count > MaxCommandHistory)
			{
				if (ReferenceEquals(_curCommand, _commandHistory.First))
					_curCommand = null;
				_commandHistory.RemoveFirst();
			}
		}

		private static Widget CreateLabelForLogEntry(LogEntry logEntry)
		{
			var ret = new Label();
			ret.Text = logEntry.Text.TrimEnd();
			ret.TextRenderer.OversizeMode = OversizeMode.Wrap;
			ret.TextRenderer.HAlignment = HAlignment.Left;
			ret.TextRenderer.VAlignment = VAlignment.Top;
			ret.TextRenderer.Color = GetLogLabelColor(logEntry.LogType);
			ret.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
			return ret;
		}

		private static Color GetLogLabelColor(LogTypes logType)
		{
			switch (logType)
			{
				case LogTypes.ScriptInput: return Color.Gray;
				case LogTypes.ScriptOutput: return Color.Green;
				case LogTypes.Error:
				case LogTypes.ScriptOutputError: return Color.Red;

				default: return Color.White;
			}
		}

		private async void KeepScrolledToEnd()
		{
			if (IsActive && VerticalScrollBar.Value >= VerticalScrollBar.MaxValue)
			{
				// New log entries will cause the scroll bars to refresh. After that point, check
				// if still scrolled to end, and update if necessary.
				await Until.Event<EventArgs>(eh => ScrollBarController.ScrollBarsRefreshed += eh,
				                             eh => ScrollBarController.ScrollBarsRefreshed -= eh);
				VerticalScrollBar.Value = VerticalScrollBar.MaxValue;
			}
		}


		private readonly Action<string> _onSubmit;
		private readonly TextEditField _scriptEntryField;
		private readonly Button _submitBtn;
		private readonly LinkedList<string> _commandHistory = new LinkedList<string>();
		private LinkedListNode<string> _curCommand = null;
		private int p_maxCommandHistory = 100;
	}
}
