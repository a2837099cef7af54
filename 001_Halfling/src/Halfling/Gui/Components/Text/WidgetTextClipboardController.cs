using System;
using System.Runtime.InteropServices;
using System.Threading;
using Halfling.Input;

namespace Halfling.Gui.Components.Text
{
	// Halfling.Gui has an InputButton of its own; the keys here are keyboard buttons.
	using InputButton = Halfling.Input.InputButton;

	/// <summary>
	/// Cut, copy and paste for a <see cref="WidgetTextEditController"/>: <see cref="CommandKey"/> with
	/// <see cref="CutHotkey"/>, <see cref="CopyHotkey"/> or <see cref="PasteHotkey"/>. Text goes through the system
	/// clipboard where it can be reached (it needs an STA thread and a desktop); otherwise through a clipboard of the process.
	/// </summary>
	public class WidgetTextClipboardController : WidgetComponent, IInputFilterSuppressor
	{
		#region Fields

		private static string s_processClipboard = "";

		private readonly WidgetTextEditController _editController;
		private bool _suppressInputFiltering;

		#endregion

		#region Constructor

		public WidgetTextClipboardController(WidgetTextEditController editController)
		{
			_editController = editController ?? throw new ArgumentNullException(nameof(editController));
			AllowCopy = true;
			AllowPaste = true;

			Keyboard keyboard = App.Keyboard;
			if (keyboard != null)
			{
				CommandKey = keyboard.ViControl;
				CutHotkey = keyboard.ViX;
				CopyHotkey = keyboard.ViC;
				PasteHotkey = keyboard.ViV;
			}
		}

		#endregion

		#region Properties

		/// <summary>If false, text cannot be cut or copied out of the field (password fields).</summary>
		public bool AllowCopy { get; set; }

		/// <summary>If false, text cannot be pasted into the field.</summary>
		public bool AllowPaste { get; set; }

		/// <summary>The modifier that has to be held with the hotkeys.</summary>
		public InputButton CommandKey { get; set; }

		public InputButton CutHotkey { get; set; }

		public InputButton CopyHotkey { get; set; }

		public InputButton PasteHotkey { get; set; }

		bool IInputFilterSuppressor.SuppressInputFiltering => _suppressInputFiltering;

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetTextClipboardController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			AllowCopy = other.AllowCopy;
			AllowPaste = other.AllowPaste;
			CommandKey = other.CommandKey;
			CutHotkey = other.CutHotkey;
			CopyHotkey = other.CopyHotkey;
			PasteHotkey = other.PasteHotkey;
		}

		/// <summary>Puts the selected text on the clipboard and deletes it from the field.</summary>
		public void Cut()
		{
			TextSelectionProvider selection = _editController.SelectionProvider;
			if (!AllowCopy || !selection.HasSelection)
				return;
			SetClipboardText(selection.SelectedText);
			selection.DeleteTextAtSelection(false);
		}

		/// <summary>Puts the selected text on the clipboard.</summary>
		public void Copy()
		{
			TextSelectionProvider selection = _editController.SelectionProvider;
			if (!AllowCopy || !selection.HasSelection)
				return;
			SetClipboardText(selection.SelectedText);
		}

		/// <summary>Replaces the selection with the clipboard's text, filtered like typed text.</summary>
		public void Paste()
		{
			if (!AllowPaste)
				return;
			string text = GetClipboardText();
			if (!string.IsNullOrEmpty(text))
				_editController.InsertText(text);
		}

		protected override void OnComponentActivated()
		{
			Widget.AfterFrameInput += OnAfterFrameInput;
		}

		protected override void OnComponentDeactivated()
		{
			Widget.AfterFrameInput -= OnAfterFrameInput;
		}

		private void OnAfterFrameInput(object sender, EventArgs e)
		{
			_suppressInputFiltering = true;
			try
			{
				if (CommandKey == null || !CommandKey.IsDown)
					return;

				if (CutHotkey != null && CutHotkey.WasPressed)
					Cut();
				else if (CopyHotkey != null && CopyHotkey.WasPressed)
					Copy();
				else if (PasteHotkey != null && PasteHotkey.WasPressed)
					Paste();
			}
			finally
			{
				_suppressInputFiltering = false;
			}
		}

		private static void SetClipboardText(string text)
		{
			s_processClipboard = text;
			if (!CanUseSystemClipboard())
				return;
			try
			{
				System.Windows.Forms.Clipboard.SetText(text);
			}
			catch (ExternalException) { }
			catch (ThreadStateException) { }
			catch (InvalidOperationException) { }
		}

		private static string GetClipboardText()
		{
			if (CanUseSystemClipboard())
			{
				try
				{
					if (System.Windows.Forms.Clipboard.ContainsText())
						return System.Windows.Forms.Clipboard.GetText();
				}
				catch (ExternalException) { }
				catch (ThreadStateException) { }
				catch (InvalidOperationException) { }
			}
			return s_processClipboard;
		}

		private static bool CanUseSystemClipboard()
		{
			// the system clipboard only works from a single-threaded apartment
			return Thread.CurrentThread.GetApartmentState() == ApartmentState.STA;
		}

		#endregion
	}
}
