using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using System;

namespace Halfling.Gui.Quick
{
	/// <summary>
	/// Provides extension methods for widgets in the Halfling.Gui.Quick.WidgetTypes namespace.
	/// </summary>
	public static class BasicWidgetExtensions
	{
		/// <summary>
		/// Instructs the GUI to generate an empty spacer. This just declares the required space in the declaration phase.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="size">The pixel dimension of the spacer.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void EmptySpace(this IQuickGui gui, float size, params IQuickWidgetModifier<Widget>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Widget emptyWidget = gui.DeclareWidget(EmptyWidgetType.Instance, modifiers);
					emptyWidget.Width = size;
					emptyWidget.Height = size;

					break;

				case QuickGuiPhase.Output:
					Widget output;
					gui.TryRetrieveWidget(EmptyWidgetType.Instance, out output, modifiers);
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a visual-only horizontal divider.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void HorizontalDivider(this IQuickGui gui, params IQuickWidgetModifier<StaticWidget>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					gui.DeclareWidget(HorizontalDividerType.Instance, modifiers);

					break;

				case QuickGuiPhase.Output:
					StaticWidget output;
					gui.TryRetrieveWidget(HorizontalDividerType.Instance, out output, modifiers);
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a visual-only vertical divider.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void VerticalDivider(this IQuickGui gui, params IQuickWidgetModifier<StaticWidget>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					gui.DeclareWidget(VerticalDividerType.Instance, modifiers);

					break;

				case QuickGuiPhase.Output:
					StaticWidget output;
					gui.TryRetrieveWidget(VerticalDividerType.Instance, out output, modifiers);
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a label. In the declaration phase, this declares the text to display.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="text">The text to display. Null is displayed as an empty string.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void Label(this IQuickGui gui, string text, params IQuickWidgetModifier<Gui.Label>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Label label = gui.DeclareWidget(LabelType.Instance, modifiers);
					label.Text = text ?? "";

					break;

				case QuickGuiPhase.Output:
					Label output;
					gui.TryRetrieveWidget(LabelType.Instance, out output, modifiers);
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate an image.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="sprite">The sprite that will be displayed by the Image widget.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void Image(this IQuickGui gui, Halfling.Graphics.ISprite sprite, params IQuickWidgetModifier<Gui.Image>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Gui.Image image = gui.DeclareWidget(ImageType.Instance, modifiers);
					image.Sprite.CopySpriteFrom(sprite);

					break;

				case QuickGuiPhase.Output:
					Gui.Image output;
					gui.TryRetrieveWidget(ImageType.Instance, out output, modifiers);
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a button with text. Use <see cref="Halfling.Gui.Quick.WidgetModifiers.SizeModifier"/> to control the size.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="text">The text to display, aligned center.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>true if the button is clicked, false otherwise.</returns>
		public static bool Button(this IQuickGui gui, string text, params IQuickWidgetModifier<Gui.Button>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Gui.Button button = gui.DeclareWidget(ButtonType.Instance, modifiers);
					button.Text = text ?? "";

					break;

				case QuickGuiPhase.Output:
					Gui.Button output;
					if (gui.TryRetrieveWidget(ButtonType.Instance, out output, modifiers))
					{
						if (output.WasClicked)
						{
							gui.InvalidateFutureRetrievals();
							output.WasClicked = false;
							return true;
						}
						else
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}

			return false;
		}

		/// <summary>
		/// Instructs the GUI to generate an image-button with text. Use <see cref="Halfling.Gui.Quick.WidgetModifiers.SizeModifier"/> to control the size.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="text">The text to display, aligned center.</param>
		/// <param name="sprite">The sprite that will be displayed by the Image portion of the widget.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>true if the button is clicked, false otherwise.</returns>
		public static bool ImageButton(this IQuickGui gui, string text, Halfling.Graphics.ISprite sprite, params IQuickWidgetModifier<Gui.ImageButton>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					ImageButton button = gui.DeclareWidget(ImageButtonType.Instance, modifiers);
					button.Text = text ?? "";
					button.ImageSprite.CopySpriteFrom(sprite);

					break;

				case QuickGuiPhase.Output:
					ImageButton output;
					if (gui.TryRetrieveWidget(ImageButtonType.Instance, out output, modifiers))
					{
						if (output.WasClicked)
						{
							gui.InvalidateFutureRetrievals();
							output.WasClicked = false;
							return true;
						}
						else
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}

			return false;
		}

		/// <summary>
		/// Instructs the GUI to generate a toggle button. Use <see cref="Halfling.Gui.Quick.WidgetModifiers.SizeModifier"/> to control the size.
		/// In the declaration phase, this declares the text and the selected state. In the output phase, this will attempt to retrieve output from the
		/// GUI and if the attempt succeeds, the selected state will be updated from the toggle button (i.e. it will be the value from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), the selected parameter will remain how it was.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="style">The style of button to display.</param>
		/// <param name="text">The text to display on the button. Null is displayed as an empty string.</param>
		/// <param name="selected">The currently-selected state.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void ToggleButton(this IQuickGui gui, ToggleButton.Style style, string text, ref bool selected, params IQuickWidgetModifier<Gui.ToggleButton>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Gui.ToggleButton toggleButton = gui.DeclareWidget(ToggleButtonType.GetTypeInstanceForStyle(style), modifiers);
					toggleButton.Text = text ?? "";
					toggleButton.IsSelected = selected;

					break;

				case QuickGuiPhase.Output:
					Gui.ToggleButton output;
					if (gui.TryRetrieveWidget(ToggleButtonType.GetTypeInstanceForStyle(style), out output, modifiers))
					{
						if (output.IsSelected != selected)
						{
							selected = output.IsSelected;
							gui.InvalidateFutureRetrievals();
						}
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a toggle button. In the declaration phase, this declares the text and the selected state. In the output phase,
		/// this will attempt to retrieve output from the GUI and if the attempt succeeds, the selected state will be updated from the toggle button
		/// (i.e. it will be the value from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), the selected parameter will remain how it was.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="style">The style of button to display.</param>
		/// <param name="text">The text to display on the button. Null is displayed as an empty string.</param>
		/// <param name="selected">The currently-selected state.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>The updated selected state.</returns>
		public static bool ToggleButton(this IQuickGui gui, ToggleButton.Style style, string text, bool selected, params IQuickWidgetModifier<Gui.ToggleButton>[] modifiers)
		{
			ToggleButton(gui, style, text, ref selected, modifiers);
			return selected;
		}

		/// <summary>
		/// Instructs the GUI to generate a text edit field. In the declaration phase, this declares the text unless the field is focused. In the output phase,
		/// this will attempt to retrieve output from the GUI and if the attempt succeeds and the field is not focused, the text will be updated from the
		/// field (i.e. it will be the text from the last render). Single-line fields give up focus when enter is pressed.
		/// If the attempt fails (i.e. the GUI did not generate any output), the text string will remain how it was.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="style">The style of text edit field to display.</param>
		/// <param name="text">The text to display in the field. Null is displayed as an empty string.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void TextEditField(this IQuickGui gui, Gui.TextEditField.Style style, ref string text, params IQuickWidgetModifier<Gui.TextEditField>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:
					Gui.TextEditField button = gui.DeclareWidget(TextEditFieldType.GetTypeInstanceForStyle(style), modifiers);
					if (!button.FocusController.IsFocused)
						button.Text = text ?? "";

					break;

				case QuickGuiPhase.Output:
					Gui.TextEditField output;
					if (gui.TryRetrieveWidget(TextEditFieldType.GetTypeInstanceForStyle(style), out output, modifiers))
					{
						if (output.FocusController.IsFocused)
						{
							if (((style == Gui.TextEditField.Style.SingleLine) || (style == Gui.TextEditField.Style.SingleLinePassword))
								&& App.Keyboard.HotkeyPressed(Input.Key.ViEnter, true))
								output.FocusController.RelinquishFocus();
						}

						if (!output.FocusController.IsFocused
							&& (output.Text != text))
						{
							text = output.Text;
							gui.InvalidateFutureRetrievals();
						}
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a text edit field. In the declaration phase, this declares the text unless the field is focused.
		/// In the output phase, this will attempt to retrieve output from the GUI and if the attempt succeeds and the field is not focused,
		/// the text will be updated from the field (i.e. it will be the text from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), the text string will remain how it was.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="style">The style of text edit field to display.</param>
		/// <param name="text">The text to display in the field. Null is displayed as an empty string.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>The updated text.</returns>
		public static string TextEditField(this IQuickGui gui, Gui.TextEditField.Style style, string text, params IQuickWidgetModifier<Gui.TextEditField>[] modifiers)
		{
			TextEditField(gui, style, ref text, modifiers);
			return text;
		}

		/// <summary>
		/// Instructs the GUI to generate a progress bar. This just declares the progress bar value in the declaration phase.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="value">The progress bar value, in the range [0, 1].</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void ProgressBar(this IQuickGui gui, float value, params IQuickWidgetModifier<Gui.ProgressBar>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Gui.ProgressBar progressBar = gui.DeclareWidget(ProgressBarType.Instance, modifiers);
					progressBar.Value = value;

					break;

				case QuickGuiPhase.Output:
					Gui.ProgressBar output;
					gui.TryRetrieveWidget(ProgressBarType.Instance, out output, modifiers);
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a horizontal scroll bar. This just declares the scroll bar value.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="value">The scroll bar value, in the range [0, 1]. Will not be modified if the widget could not be retrieved.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void HorizontalScrollBar(this IQuickGui gui, ref float value, params IQuickWidgetModifier<Gui.ScrollBar>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Gui.ScrollBar scrollBar = gui.DeclareWidget(HorizontalScrollBarType.Instance, modifiers);
					scrollBar.Value = value;

					break;

				case QuickGuiPhase.Output:
					Gui.ScrollBar output;
					if (gui.TryRetrieveWidget(HorizontalScrollBarType.Instance, out output, modifiers))
					{
						if (!output.Value.Equals(value))
						{
							value = output.Value;
							gui.InvalidateFutureRetrievals();
						}
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a horizontal scroll bar. This just declares the scroll bar value.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="value">The scroll bar value, in the range [0, 1].</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>The updated value.</returns>
		public static float HorizontalScrollBar(this IQuickGui gui, float value, params IQuickWidgetModifier<Gui.ScrollBar>[] modifiers)
		{
			HorizontalScrollBar(gui, ref value, modifiers);
			return value;
		}

		/// <summary>
		/// Instructs the GUI to generate a vertical scroll bar. This just declares the scroll bar value.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="value">The scroll bar value, in the range [0, 1]. Will not be modified if the widget could not be retrieved.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void VerticalScrollBar(this IQuickGui gui, ref float value, params IQuickWidgetModifier<Gui.ScrollBar>[] modifiers)
		{
			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					Gui.ScrollBar scrollBar = gui.DeclareWidget(VerticalScrollBarType.Instance, modifiers);
					scrollBar.Value = value;

					break;

				case QuickGuiPhase.Output:
					Gui.ScrollBar output;
					if (gui.TryRetrieveWidget(VerticalScrollBarType.Instance, out output, modifiers))
					{
						if (!output.Value.Equals(value))
						{
							value = output.Value;
							gui.InvalidateFutureRetrievals();
						}
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a vertical scroll bar. This just declares the scroll bar value.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="value">The scroll bar value, in the range [0, 1].</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>The updated value.</returns>
		public static float VerticalScrollBar(this IQuickGui gui, float value, params IQuickWidgetModifier<Gui.ScrollBar>[] modifiers)
		{
			VerticalScrollBar(gui, ref value, modifiers);
			return value;
		}
	}
}
