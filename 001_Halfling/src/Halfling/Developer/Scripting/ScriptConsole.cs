/*
 * Console that lists log entries from a data source as wrapped, colored labels, with an entry
 * field, a Submit button and a history menu docked at the bottom. Submitting passes the text to
 * the onSubmit callback and appends it to a bounded history unless it repeats the newest entry,
 * then clears the field. The Up and Down keys and the history menu move a cursor, _curCommand,
 * through that history; null means a fresh line. The view follows new content only while it is
 * already scrolled to the end.
 */
using System;
using System.Collections.Generic;
using Halfling.Gui;
using Halfling.Async;
using Halfling.Gui.Components.DataBinding;
using Halfling.Graphics.Text;
using Halfling.Logging;
using Halfling.Gui.Components.Children;
using Halfling.Geometry;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;
using Halfling.Input;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick;
using Halfling.Graphics;

namespace Halfling.Developer
{
	public class ScriptConsole : ScrollBox
	{
		readonly LinkedList<string> _commandHistory = new LinkedList<string>();
		/// <summary>
		/// Defaults to 100; the setter rejects values of zero or less and trims the history at
		/// once.
		/// </summary>
		int p_maxCommandHistory = 100;
		readonly Action<string> _onSubmit;
		readonly TextEditField _scriptEntryField;
		readonly Button _submitBtn;
		/// <summary>
		/// Browsing cursor into _commandHistory; null means not browsing, so Up starts at the
		/// newest entry.
		/// </summary>
		LinkedListNode<string> _curCommand;

		public int MaxCommandHistory
		{
			get => p_maxCommandHistory;
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException(nameof(value));

				p_maxCommandHistory = value;
				ExpireCommandHistory();
			}
		}

		public ScriptConsole(IDataSource<LogEntry> logDataSource, Action<string> onSubmit)
		{
			if (logDataSource == null)
				throw new ArgumentNullException(nameof(logDataSource));

			if (onSubmit == null)
				throw new ArgumentNullException(nameof(onSubmit));

			_onSubmit = onSubmit;

			NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.8f);
			Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			Children.BorderPadding = new Borders(2);
			ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
			ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
			HorizontalScrollBar.SelfActive = false;

			// Child additions, resizes and activation all re-pin the view to the bottom when it
			// was already there.
			Children.ChildAdded += (a, b) => KeepScrolledToEnd();
			ScreenRectSizeChanged += (_, __) => KeepScrolledToEnd();
			void HandleActivated(object a, EventArgs b) => KeepScrolledToEnd();
			Activated += HandleActivated;

			Children.BindToData<LogEntry>(logDataSource,
				widgetCreator: CreateLabelForLogEntry);

			// Add script entry widgets
			{
				var dockPanel = new LayoutBox
				{
					Height = 24.0f,
					DockMode = DockMode.Bottom,
				};
				dockPanel.NineSlice.Flags = NineSliceFlags.None;
				DockedChildren.Insert(0, dockPanel);

				_scriptEntryField = new TextEditField(TextEditField.Style.SingleLine)
				{
					AnchorRect = AnchorPresets.Fill,
				};
				dockPanel.AddChild(_scriptEntryField);

				_submitBtn = new Button()
				{
					Text = "Submit",
					DockMode = DockMode.Right,
					Width = 60.0f,
				};
				dockPanel.DockedChildren.Add(_submitBtn);
				_submitBtn.Clicked += OnSubmit;

				var historyMenu = new ContextMenu();
				var historyMenuQuickMgr = new QuickWidgetManager(OnHistoryGui, historyMenu);
				historyMenu.Components.Add(historyMenuQuickMgr);

				var historyBtn = new Button()
				{
					Text = "↓",
					Width = 20.0f,
					DockMode = DockMode.Left,
				};
				dockPanel.DockedChildren.Add(historyBtn);
				historyBtn.Clicked += (sender, eventArgs) => historyMenu.ShowNear(Root, historyBtn.ScreenRect, Corner.BottomLeft, Corner.TopLeft);
			}

			AfterFrameInput += HandleInput;
			Activated += OnActivated;
		}

		public void ClearCommandHistory()
		{
			_commandHistory.Clear();
			_curCommand = null;
		}

		void OnActivated(object sender, EventArgs e)
		{
			_scriptEntryField.FocusController.RequestFocus();
		}

		void HandleInput(object sender, EventArgs e)
		{
			if (!IsActive)
				return;

			// Submit is enabled only while the field has text.
			_submitBtn.SelfInputActive = _scriptEntryField.Text.Length > 0;

			if (_scriptEntryField.FocusController.IsFocused)
			{
				if (App.Keyboard.HotkeyPressed(Key.ViEnter))
				{
					// The arguments are null here; OnSubmit does not read them.
					OnSubmit(null, null);
				}
				if (App.Keyboard.HotkeyPressed(Key.ViUpArrow))
				{
					// Example: with history [a, b, c] and no cursor, Up shows c, then b, then a,
					// and further Up presses stay on a.
					LinkedListNode<string> prevCommand = _curCommand != null ? _curCommand.Previous : _commandHistory.Last;
					if (prevCommand != null)
					{
						_curCommand = prevCommand;
						_scriptEntryField.Text = _curCommand.Value;
						_scriptEntryField.TextSelection.PutCaretAtEndOfText();
					}
				}
				else if (App.Keyboard.HotkeyPressed(Key.ViDownArrow))
				{
					// Down past the newest entry, or with no cursor, sets the cursor to null and
					// clears the field.
					LinkedListNode<string> nextCommand = _curCommand?.Next;
					_curCommand = nextCommand;
					_scriptEntryField.Text = _curCommand?.Value ?? "";
					_scriptEntryField.TextSelection.PutCaretAtEndOfText();
				}
			}
		}

		void OnHistoryGui(QuickGui gui)
		{
			if (_commandHistory.Count > 0)
			{
				// Items are listed from newest to oldest.
				for (LinkedListNode<string> node = _commandHistory.Last; node != null; node = node.Previous)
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

		void OnSubmit(object sender, EventArgs e)
		{
			string scriptStr = _scriptEntryField.Text;
			if (scriptStr.Length > 0)
			{
				// Only consecutive repeats are skipped. Example: submitting "x" twice in a row
				// stores one entry, while "x", "y", "x" stores three.
				if (scriptStr != _commandHistory.Last?.Value)
				{
					_commandHistory.AddLast(scriptStr);
					ExpireCommandHistory();
				}
				// The cursor is reset so the next Up starts from the newest entry.
				_curCommand = null;
				// The callback runs before the field is cleared, so if it throws, the typed text
				// stays in the field.
				_onSubmit(scriptStr);
				_scriptEntryField.Text = "";
			}
		}

		void ExpireCommandHistory()
		{
			while (_commandHistory.Count > MaxCommandHistory)
			{
				// The oldest entry is removed first; a cursor on it is reset so the cursor never
				// points at a detached node.
				if (ReferenceEquals(_curCommand, _commandHistory.First))
					_curCommand = null;
				_commandHistory.RemoveFirst();
			}
		}

		static Widget CreateLabelForLogEntry(LogEntry logEntry)
		{
			var label = new Label();

			// Trailing whitespace, such as a final newline, is trimmed so it does not add an empty
			// wrapped line.
			label.Text = logEntry.Text.TrimEnd();
			label.TextRenderer.OversizeMode = OversizeMode.Wrap;
			label.TextRenderer.HAlignment = HAlignment.Left;
			label.TextRenderer.VAlignment = VAlignment.Top;
			label.TextRenderer.Color = GetLogLabelColor(logEntry.LogType);
			label.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

			return label;
		}

		static Color GetLogLabelColor(LogTypes logType)
		{
			switch (logType)
			{
				case LogTypes.ScriptInput:
					return Color.Gray;
				case LogTypes.ScriptOutput:
					return Color.Green;
				// Script errors and general errors share red.
				case LogTypes.ScriptOutputError: case LogTypes.Error:
					return Color.Red;
				default:
					return Color.White;
			}
		}

		async void KeepScrolledToEnd()
		{
			// The view snaps only when it is already at the bottom, so a user who has scrolled up
			// stays put. It waits for the next scroll-bar refresh so that MaxValue reflects the
			// new content.
			if (IsActive && VerticalScrollBar.Value >= VerticalScrollBar.MaxValue)
			{
				await Until.Event<EventArgs>(
					eh => ScrollBarController.ScrollBarsRefreshed += eh,
					eh => ScrollBarController.ScrollBarsRefreshed -= eh);
				VerticalScrollBar.Value = VerticalScrollBar.MaxValue;
			}
		}
	}
}
