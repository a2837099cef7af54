/*
 * Builds a developer console: log entries from a data source appear as colored, wrapped labels in
 * a vertically scrolling list. An entry field, a history drop-down and a Submit button sit docked
 * along the bottom. Submitting passes the text to the caller's callback, clears the field and
 * records it in a bounded history list. Arrow keys and the history menu share one cursor node into
 * that list, so trimming or clearing the history also resets the cursor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Async;
using Halfling.Gui;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Input;
using Halfling.Logging;

namespace Halfling.Developer
{
	public class ScriptConsole : ScrollBox
	{
		private readonly System.Action<string> _onSubmit;

		/// <summary>
		/// Oldest command at First, newest at Last; ExpireCommandHistory keeps the count at or
		/// below MaxCommandHistory by dropping from the front.
		/// </summary>
		private readonly LinkedList<string> _commandHistory = new LinkedList<string>();
		private int p_maxCommandHistory = 100;
		public int MaxCommandHistory
		{
			get
			{
				return p_maxCommandHistory;
			}
			set
			{
				// Zero or negative caps are rejected; lowering the cap trims the oldest entries at
				// once.
				if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value));
				p_maxCommandHistory = value;
				ExpireCommandHistory();
			}
		}

		private readonly TextEditField _scriptEntryField;
		private readonly Button _submitBtn;

		/// <summary>
		/// Node currently recalled by the arrow keys or the history menu; null means no entry is
		/// recalled, so Up starts from the newest.
		/// </summary>
		private LinkedListNode<string> _curCommand;

		public ScriptConsole(IDataSource<LogEntry> logDataSource, System.Action<string> onSubmit)
		{
			if (logDataSource == null) throw new ArgumentNullException(nameof(logDataSource));
			if (onSubmit == null) throw new ArgumentNullException(nameof(onSubmit));
			_onSubmit = onSubmit;

			NineSlice.CenterSprite.VertexColor = new Graphics.Color(0, 0, 0, 0.8f);

			Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			Children.BorderPadding = new Borders(2f);

			ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
			ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;

			Children.ChildAdded += (sender, args) =>
			{
				KeepScrolledToEnd();
			};
			ScreenRectSizeChanged += (sender, args) =>
			{
				KeepScrolledToEnd();
			};
			Activated += (sender, args) =>
			{
				KeepScrolledToEnd();
			};

			Children.BindToData<LogEntry>(logDataSource, createWidget: CreateLabelForLogEntry);

			var scriptEntryBox = new LayoutBox
			{
				Height = 24f,
				DockMode = DockMode.Bottom,
				NineSlice =
				{
					Flags = NineSliceFlags.None,
				},
			};
			// Index 0 puts the entry row first among the docked children.
			DockedChildren.Insert(0, scriptEntryBox);
			_scriptEntryField = new TextEditField(TextEditField.Mode.SingleLine)
			{
				AnchorRect = AnchorPresets.Fill,
			};
			scriptEntryBox.AddChild(_scriptEntryField);

			_submitBtn = new Button
			{
				Text = "Submit",
				DockMode = DockMode.Right,
				Width = 60f,

			};
			scriptEntryBox.DockedChildren.Add(_submitBtn);
			_submitBtn.Clicked += OnSubmit;

			var historyMenu = new ContextMenu();
			var historyMenuGui = new QuickWidgetManager(OnHistoryGui, historyMenu);
			historyMenu.Components.Add(historyMenuGui);

			var historyBtn = new Button
			{
				Text = "↓",
				Width = 20,
				DockMode = DockMode.Left,
			};
			scriptEntryBox.DockedChildren.Add(historyBtn);
			historyBtn.Clicked += (sender, args) =>
			{
				historyMenu.ShowNear(Root, historyBtn.ScreenRect);
			};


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
			if (!IsActive) return;

			// Submit is disabled while the field is empty; OnSubmit also ignores empty text, so
			// Enter on an empty field does nothing.
			_submitBtn.WidgetInputEnabled = _scriptEntryField.Text.Length > 0;

			if (_scriptEntryField.FocusController.IsFocused)
			{
				if (App.Keyboard.KeyWasPressed(Key.Enter))
				{
					OnSubmit(null, null);
				}

				if (App.Keyboard.KeyWasPressed(Key.UpArrow))
				{
					// Up with no selection jumps to the newest command, then steps to older ones;
					// at the oldest entry it stays put.
					var newCommand = _curCommand == null ? _commandHistory.Last : _curCommand.Previous;
					if (newCommand != null)
					{
						_curCommand = newCommand;
						_scriptEntryField.Text = _curCommand.Value;
						_scriptEntryField.TextSelection.PutCaretAtEndOfText();
					}
				}
				else if (App.Keyboard.KeyWasPressed(Key.DownArrow))
				{
					// Down past the newest command, or with nothing selected, clears the cursor
					// and empties the field; e.g. with history [a, b] and b recalled, Down gives
					// an empty field and Up then gives b again.
					var newCommand = _curCommand?.Next;
					_curCommand = newCommand;
					_scriptEntryField.Text = _curCommand?.Value ?? "";
					_scriptEntryField.TextSelection.PutCaretAtEndOfText();
				}
			}
		}

		private void OnHistoryGui(QuickGui gui)
		{
			if (_commandHistory.Count > 0)
			{
				// Listed newest first; picking an item also sets the cursor, so the arrow keys
				// continue from it.
				for (var node = _commandHistory.Last; node != null; node = node.Previous)
				{
					if (gui.MenuItem(node.Value))
					{
						_scriptEntryField.Text = node.Value;
						_curCommand = node;
						_scriptEntryField.FocusController.RequestFocus();
						_scriptEntryField.TextSelection.PutCaretAtEndOfText();
					}
				}
			}
			else
			{
				gui.Label("No command history.", QuickWidgetModifiers.AutoWidth);
			}
		}

		private void OnSubmit(object sender, EventArgs e)
		{
			var command = _scriptEntryField.Text;
			if (command.Length > 0)
			{
				// Only an immediate repeat is skipped: submitting x, x, y, x stores x, y, x.
				if (command != _commandHistory.Last?.Value)
				{
					_commandHistory.AddLast(command);
					ExpireCommandHistory();
				}

				// Resetting the cursor makes the next Up start at the newest entry again.
				_curCommand = null;
				_onSubmit(command);
				_scriptEntryField.Text = "";
			}
		}

		private void ExpireCommandHistory()
		{
			while (_commandHistory.Count > MaxCommandHistory)
			{
				// The cursor would otherwise point at a removed node, so it is cleared before the
				// removal.
				if (_curCommand == _commandHistory.First)
				{
					_curCommand = null;
				}
				_commandHistory.RemoveFirst();
			}
		}

		private static Widget CreateLabelForLogEntry(LogEntry logEntry)
		{
			// TrimEnd removes trailing whitespace, such as a final newline, before the label sizes
			// its height to the wrapped text.
			var label = new Label
			{
				Text = logEntry.Text.TrimEnd(),
				TextRenderer =
				{
					AutoWrap = true,
					HAlignment = Graphics.Text.HAlignment.Left,
					VAlignment = Graphics.Text.VAlignment.Top,
					Color = GetLogLabelColor(logEntry.LogType),
				},
				AutoSize =
				{
					AutoHeightMode = AutoSizeMode.Enable,
				},
			};
			return label;
		}

		private static Graphics.Color GetLogLabelColor(LogTypes logType)
		{
			switch (logType)
			{
			case LogTypes.ScriptInput: return Graphics.Color.Gray;
			case LogTypes.ScriptOutput: return Graphics.Color.Green;
			case LogTypes.Error: return Graphics.Color.Red;
			case LogTypes.ScriptOutputError: return Graphics.Color.Red;
			default: return Graphics.Color.White;
			}
		}

		private async void KeepScrolledToEnd()
		{
			// Snaps to the bottom only when the view was already at the end, so a view scrolled up
			// stays put; waiting for ScrollBarsRefreshed lets MaxValue include the new content
			// first.
			if (IsActive && VerticalScrollBar.Value >= VerticalScrollBar.MaxValue)
			{
				await Until.Event(eh => ScrollBarController.ScrollBarsRefreshed += eh,
					eh => ScrollBarController.ScrollBarsRefreshed -= eh);
				VerticalScrollBar.Value = VerticalScrollBar.MaxValue;
			}
		}
	}
}
