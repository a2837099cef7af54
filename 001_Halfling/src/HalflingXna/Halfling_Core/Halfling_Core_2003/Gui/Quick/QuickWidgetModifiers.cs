using Halfling.Geometry;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Menus;
using Halfling.Gui.Components.Multi;
using Halfling.Gui.Components.Multi.Menu;
using Halfling.Gui.Components.Multi.Scrolling;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Themes;
using Halfling.Gui.Themes.Styles;
using Halfling.Gui.Widgets;
using Halfling.Gui.Widgets.Dock;
using Halfling.Gui.Widgets.Progression;
using Halfling.Input;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using System.Drawing;
using Color = Halfling.Graphics.Color;

namespace Halfling.Gui.Quick
{
    public static class QuickWidgetModifiers
    {
        #region Widget

        /// <summary>
        /// This property is for debugging. If you have set it you can get it using WidgetName in watch windows during debugging.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> DebugName(string name)
        {
            return new WidgetNameModifier(name);
        }

        /// <summary>
        /// Locations are measured in pixels from the top left.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Rect(Rect rect)
        {
            return new WidgetRectModifier(rect);
        }

        /// <summary>
        /// Locations are measured in pixels from the top left
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Rect(float x, float y, float width, float height)
        {
            return new WidgetRectModifier(new Rect(x, y, width, height));
        }

        public static IQuickWidgetModifier<Widget> Location(Vector2D loc)
        {
            return new WidgetLocationModifier(loc);
        }

        public static IQuickWidgetModifier<Widget> Location(float x, float y)
        {
            return new WidgetLocationModifier(new Vector2D(x, y));
        }

        public static IQuickWidgetModifier<Widget> Size(Vector2D size)
        {
            return new WidgetSizeModifier(size);
        }
        
        public static IQuickWidgetModifier<Widget> Size(float width, float height)
        {
            return new WidgetSizeModifier(new Vector2D(width, height));
        }

        public static IQuickWidgetModifier<Widget> X(float x)
        {
            return new WidgetXModifier(x);
        }

        public static IQuickWidgetModifier<Widget> Y(float y)
        {
            return new WidgetYModifier(y);
        }

        public static IQuickWidgetModifier<Widget> Width(float width)
        {
            return new WidgetWidthModifier(width);
        }

        public static IQuickWidgetModifier<Widget> Height(float height)
        {
            return new WidgetHeightModifier(height);
        }

        public static IQuickWidgetModifier<Widget> Left(float left)
        {
            return new WidgetLeftModifier(left);
        }

        public static IQuickWidgetModifier<Widget> Right(float right)
        {
            return new WidgetRightModifier(right);
        }

        public static IQuickWidgetModifier<Widget> Top(float top)
        {
            return new WidgetTopModifier(top);
        }

        public static IQuickWidgetModifier<Widget> Bottom(float bottom)
        {
            return new WidgetBottomModifier(bottom);
        }

        public static IQuickWidgetModifier<Widget> AnchorRect(Rect anchorRect)
        {
            return new WidgetAnchorRectModifier(anchorRect);
        }

        /// <summary>
        /// The percentile rect will be converted to the parent's coordinates.
        /// </summary>
        /// <param name="percentileRect"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileRect(Rect percentileRect)
        {
            return new WidgetPercentileRectModifier(percentileRect);
        }

        /// <summary>
        /// The percentile rect will be converted to the parent's coordinates.
        /// </summary>
        /// <param name="percentileRect"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileRect(float percentileX, float percentileY, float percentileWidth, float percentileHeight)
        {
            return new WidgetPercentileRectModifier(new Rect(percentileX, percentileY, percentileWidth, percentileHeight));
        }

        /// <summary>
        /// The percentile location will be converted to the parent's coordinates.
        /// </summary>
        /// <param name="percentileLoc"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileLocation(Vector2D percentileLoc)
        {
            return new WidgetPercentileLocationModifier(percentileLoc);
        }
        
        /// <summary>
        /// The percentile location will be converted to the parent's coordinates.
        /// </summary>
        /// <param name="percentileLoc"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileLocation(float percentileX, float percentileY)
        {
            return new WidgetPercentileLocationModifier(new Vector2D(percentileX, percentileY));
        }

        /// <summary>
        /// The percentile size will be converted to the parent's coordinates.
        /// </summary>
        /// <param name="percentileSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileSize(Vector2D percentileSize)
        {
            return new WidgetPercentileSizeModifier(percentileSize);
        }

        /// <summary>
        /// The percentile size will be converted to the parent's coordinates.
        /// </summary>
        /// <param name="percentileSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileSize(float percentileWidth, float percentileHeight)
        {
            return new WidgetPercentileSizeModifier(new Vector2D(percentileWidth, percentileHeight));
        }

        public static IQuickWidgetModifier<Widget> PercentileX(float percentileX)
        {
            return new WidgetPercentileXModifier(percentileX);
        }

        public static IQuickWidgetModifier<Widget> PercentileY(float percentileY)
        {
            return new WidgetPercentileYModifier(percentileY);
        }

        public static IQuickWidgetModifier<Widget> PercentileWidth(float percentileWidth)
        {
            return new WidgetPercentileWidthModifier(percentileWidth);
        }

        public static IQuickWidgetModifier<Widget> PercentileHeight(float percentileHeight)
        {
            return new WidgetPercentileHeightModifier(percentileHeight);
        }

        public static IQuickWidgetModifier<Widget> PercentileLeft(float percentileLeft)
        {
            return new WidgetPercentileLeftModifier(percentileLeft);
        }

        public static IQuickWidgetModifier<Widget> PercentileRight(float percentileRight)
        {
            return new WidgetPercentileRightModifier(percentileRight);
        }

        public static IQuickWidgetModifier<Widget> PercentileTop(float percentileTop)
        {
            return new WidgetPercentileTopModifier(percentileTop);
        }

        public static IQuickWidgetModifier<Widget> PercentileBottom(float percentileBottom)
        {
            return new WidgetPercentileBottomModifier(percentileBottom);
        }


        /// <summary>
        /// This widget will not receive input from the mouse. It will stile receive callback notifications.
        /// Use this value for widgets that fill the screen that may require callbacks (e.g:An invisible Popup Panel).
        /// </summary>
        /// <param name="inputEnabled"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> InputEnabled(bool inputEnabled)
        {
            return new WidgetInputEnabledModifier(inputEnabled);
        }

        /// <summary>
        /// Set this widgets input to disabled. It won't react to any mouse input.
        /// </summary>
        public static IQuickWidgetModifier<Widget> InputDisabled { get; } = new WidgetInputEnabledModifier(false);

        /// <summary>
        /// Docking mode relative to the parent widget. I.E what direction to dock the widget with respect to the parent widget.
        /// </summary>
        /// <param name="dockMode"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Dock(DockMode dockMode)
        {
            return new WidgetDockModeModifier(dockMode);
        }

        /// <summary>
        /// The smallest the width of this widget will be during auto sizing.
        /// </summary>
        /// <param name="minAutoWidth"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MinAutoWidth(float minAutoWidth)
        {
            return new WidgetMinAutoWidthModifier(minAutoWidth);
        }

        /// <summary>
        /// The largest the width of this widget will be during auto sizing.
        /// </summary>
        /// <param name="maxAutoWidth"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MaxAutoWidth(float maxAutoWidth)
        {
            return new WidgetMaxAutoWidthModifier(maxAutoWidth);
        }

        /// <summary>
        /// Automatically size the width. Turn on <see cref="AutoWidth"/> and use <see cref="MinAutoWidth"/> and <see cref="MaxAutoWidth"/> to constrain automatic sizing. <b>NOTE: Autosizing only works on certain widgets</b>.
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> AutoWidth { get; } = new WidgetAutoWidthModeModifier(AutoSizeMode.Enable);

        /// <summary>
        /// Stop automatic sizing from happening to the width.
        /// </summary>
        public static IQuickWidgetModifier<Widget> DisableAutoWidth { get; } = new WidgetAutoWidthModeModifier(AutoSizeMode.Disable);

        /// <summary>
        /// The smallest the height of this widget will be during auto sizing.
        /// </summary>
        /// <param name="minAutoWidth"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MinAutoHeight(float minAutoHeight)
        {
            return new WidgetMinAutoHeightModifier(minAutoHeight);
        }

        /// <summary>
        /// The largest the height of this widget will be during auto sizing.
        /// </summary>
        /// <param name="maxAutoWidth"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MaxAutoHeight(float maxAutoHeight)
        {
            return new WidgetMaxAutoHeightModifier(maxAutoHeight);
        }

        /// <summary>
        /// Automatically size the height of this widget. Turn on <see cref="AutoHeight"/> and use <see cref="MinAutoHeight(float)"/> and <see cref="MaxAutoHeight(float)"/> to constrain the automatic sizing. <b>NOTE: Autosizing only works on certain widgets</b>.
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> AutoHeight { get; } = new WidgetAutoHeightModeModifier(AutoSizeMode.Enable);

        /// <summary>
        /// Stop automatic sizing from happening to the height.
        /// </summary>
        public static IQuickWidgetModifier<Widget> DisableAutoHeight { get; } = new WidgetAutoHeightModeModifier(AutoSizeMode.Disable);


        public static IQuickWidgetModifier<Widget> AutoSizeAnchor(Vector2D autoSizeAnchor)
        {
            return new WidgetAutoSizeAnchorModifier(autoSizeAnchor);
        }

        /// <summary>
        /// Sets the auto size anchor.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> AutoSizeAnchor(float x, float y)
        {
            return new WidgetAutoSizeAnchorModifier(new Vector2D(x, y));
        }

        /// <summary>
        /// Rotates the widget counter clockwise during rendering.
        /// </summary>
        /// <param name="rot"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Rotation(Angle rot)
        {
            return new WidgetRenderRotationModifier(rot);
        }

        /// <summary>
        /// Multiples the color during rendering. Color this widget, and all of its children.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> ColorScale(Color color)
        {
            return new WidgetRenderColorScaleModifier(color);
        }

        /// <summary>
        /// Multiples the color during rendering.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> ColorScale(float r, float g, float b, float a)
        {
            return new WidgetRenderColorScaleModifier(new Color(r, g, b, a));
        }

        /// <summary>
        /// Multiply R,G,B values together; keeps alpha. Color this widget, and all of its children.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> ColorScale(float r, float g, float b)
        {
            return new WidgetRenderColorScaleModifier(new Color(r, g, b, 1));
        }

        public static IQuickWidgetModifier<Widget> ToolTip(string toolTip)
        {
            return new WidgetToolTipTextModifier(toolTip);
        }

        #endregion


        #region Label

        /// <summary>
        /// Change the rendering font.
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> Font(DynamicFont font)
        {
            return new LabelFontModifier(font);
        }
        
        /// <summary>
        /// Change the color of the text. Make sure to color the background separatley.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextColor(Color color)
        {
            return new LabelColorModifier(color);
        }

        /// <summary>
        /// Change the color of the text. Make sure to color the background separatley.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextColor(float r, float g, float b, float a)
        {
            return new LabelColorModifier(new Color(r, g, b, a));
        }

        /// <summary>
        /// Change the color of the text. Make sure to color the background separatley. Does not change alpha.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextColor(float r, float g, float b)
        {
            return new LabelColorModifier(new Color(r, g, b, 1));
        }

        /// <summary>
        /// Changes the color of the theme rect around the label. Even if the label has no text.
        /// </summary>
        /// <param name="backgroundColor"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextBackgroundColor(Color backgroundColor)
        {
            return new LabelBackgroundColorModifier(backgroundColor);
        }

        /// <summary>
        /// Changes the color of the theme rect around the label. Even if the label has no text.
        /// </summary>
        /// <param name="backgroundColor"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextBackgroundColor(float r, float g, float b, float a)
        {
            return new LabelBackgroundColorModifier(new Color(r, g, b, a));
        }

        /// <summary>
        /// Changes the color of the theme rect around the label. Even if the label has no text. Does not change alpha.
        /// </summary>
        /// <param name="backgroundColor"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextBackgroundColor(float r, float g, float b)
        {
            return new LabelBackgroundColorModifier(new Color(r, g, b, 1));
        }

        /// <summary>
        /// Change the font size.
        /// </summary>
        /// <param name="fontSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> FontSize(int fontSize)
        {
            return new LabelFontSizeModifier(fontSize);
        }

        /// <summary>
        /// Change the font style.
        /// </summary>
        /// <param name="fontStyle"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> FontStyle(FontStyle fontStyle)
        {
            return new LabelFontStyleModifier(fontStyle);
        }

        /// <summary>
        /// Bold the font.
        /// </summary>
        public static IQuickWidgetModifier<Label> Bold { get; } = new LabelBoldModifier(true);

        /// <summary>
        /// Italicize the font.
        /// </summary>
        public static IQuickWidgetModifier<Label> Italic { get; } = new LabelItalicModifier(true);

        /// <summary>
        /// Underline the font.
        /// </summary>
        public static IQuickWidgetModifier<Label> Underline { get; } = new LabelUnderlineModifier(true);

        /// <summary>
        /// Strikeout the font.
        /// </summary>
        public static IQuickWidgetModifier<Label> Strikeout { get; } = new LabelStrikeoutModifier(true);

        /// <summary>
        /// Align the text left.
        /// </summary>
        public static IQuickWidgetModifier<Label> TextAlignLeft { get; } = new LabelHAlignmentModifier(HAlignment.Left);

        /// <summary>
        /// Align the text center horizontally.
        /// </summary>
        public static IQuickWidgetModifier<Label> TextCenterHorizontal { get; } = new LabelHAlignmentModifier(HAlignment.Center);

        /// <summary>
        /// Align the text right.
        /// </summary>
        public static IQuickWidgetModifier<Label> TextAlignRight { get; } = new LabelHAlignmentModifier(HAlignment.Right);

        /// <summary>
        /// Align the text top.
        /// </summary>
        public static IQuickWidgetModifier<Label> TextAlignTop { get; } = new LabelVAlignmentModifier(VAlignment.Top);

        /// <summary>
        /// Align the text center vertically.
        /// </summary>
        public static IQuickWidgetModifier<Label> TextCenterVertical { get; } = new LabelVAlignmentModifier(VAlignment.Center);

        /// <summary>
        /// Align the text bottom.
        /// </summary>
        public static IQuickWidgetModifier<Label> TextAlignBotton { get; } = new LabelVAlignmentModifier(VAlignment.Bottom);

        /// <summary>
        /// Set a horzontal alignment on this text. Takes priority over TextAlign(H/V)Align.
        /// </summary>
        /// <param name="hAlignment"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextHAlignment(HAlignment hAlignment)
        {
            return new LabelHAlignmentModifier(hAlignment);
        }

        /// <summary>
        /// Set a vertical alignment on this text. Takes priority over TextAlign(H/V)Align.
        /// </summary>
        /// <param name="vAlignment"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextVAlignment(VAlignment vAlignment)
        {
            return new LabelVAlignmentModifier(vAlignment);
        }

        /// <summary>
        /// How much space there should be between the edges of the parent widget and the edges of the text.
        /// </summary>
        /// <param name="textPadding"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextPadding(Borders textPadding)
        {
            return new LabelPaddingModifier(textPadding);
        }

        /// <summary>
        /// How much space there should be between the edges of the parent widget and the edges of the text.
        /// </summary>
        /// <param name="textPadding"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextPadding(float left, float top, float right, float bottom)
        {
            return new LabelPaddingModifier(new Borders(left, top, right, bottom));
        }

        /// <summary>
        /// How much space there should be between the edges of the parent widget and the edges of the text.
        /// </summary>
        /// <param name="textPadding"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextPadding(float textPadding)
        {
            return new LabelPaddingModifier(new Borders(textPadding));
        }

        /// <summary>
        /// Turns on automatic wrapping with word spaces. Will not wrap words automatically.
        /// </summary>
        public static IQuickWidgetModifier<Label> WrapText { get; } = new LabelAutoWrapModifier(true);

        /// <summary>
        /// Turns on xml formatting which allows you to use xml tags to color and style labels.
        /// </summary>
        public static IQuickWidgetModifier<Label> XmlFormatting { get; } = new LabelXmlFormattingModifier(true);

        /// <summary>
        /// Don't render this text if it goes outside the region of the parent widget.
        /// </summary>
        public static IQuickWidgetModifier<Label> ClipText { get; } = new LabelClipModifier(true);

        #endregion


        #region IImageWidget
        /// <summary>
        /// If set, this value will let you override the <see cref="IImageWidget.DesiredSize"/> in code. 
        /// </summary>
        /// <param name="desiredSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<IImageWidget> DesiredImageSize(Vector2D desiredSize)
        {
            return new ImageDesiredSizeModifier(desiredSize);
        }

        /// <summary>
        /// Specifies the rules for scaling the image.
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<IImageWidget> ImageScaleMode(SpriteScaleMode scaleMode)
        {
            return new ImageScaleModeModifier(scaleMode);
        }

        /// <summary>
        /// Don't render this image if it goes outside the region of the parent widget.
        /// </summary>
        public static IQuickWidgetModifier<IImageWidget> ClipImage { get; } = new ImageClippedModifier(true);

        #endregion


        #region Button

        /// <summary>
        /// Setup a single key global hotkey for this button. This button will be triggered if the key is pressed.
        /// </summary>
        /// <param name="hotkey"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Button> Hotkey(Key hotkey)
        {
            return new ButtonHotkeyModifier(hotkey);
        }

        /// <summary>
        /// Setup a sequence of hotkeys for this button. This button will be triggered if the keys are pressed in the listed order. Typical combos are 1 mods and n keys. E.G Control + O, or Escape
        /// </summary>
        /// <param name="hotkey"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Button> HotkeyCombo(params Key[] hotkeyCombo)
        {
            return new ButtonHotkeyComboModifier(hotkeyCombo);
        }

        public static IQuickWidgetModifier<Button> SecondaryHotkey(Key hotkey)
        {
            return new ButtonSecondaryHotkeyModifier(hotkey);
        }

        /// <summary>
        /// Setup a sequence of secondary hotkeys for this button. This button will be triggered if the keys are pressed in the listed order. Typical combos are 1 mods and n keys. E.G Control + O, or Escape
        /// </summary>
        /// <param name="hotkeyCombo"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Button> SecondaryHotkeyCombo(params Key[] hotkeyCombo)
        {
            return new ButtonSecondaryHotkeyComboModifier(hotkeyCombo);
        }

        #endregion


        #region TextEditField

        /// <summary>
        /// Changes how many characters can be typed into the text box. The default is 255. This widget will also resize itself to fit the new length.
        /// </summary>
        /// <param name="maxTextLength"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<TextEditField> MaxTextLength(int maxTextLength)
        {
            return new TextEditMaxLengthModifier(maxTextLength);
        }

        /// <summary>
        /// Changes the character validation filter to be used on the textbox. Our preset filters are Alphabetic, Numeric, Printable, Custom, and None. New filters can be made custom by the user.
        /// </summary>
        /// <param name="charFilter"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<TextEditField> CharFilter(CharFilter charFilter)
        {
            return new TextEditCharFilter(charFilter);
        }

        #endregion

        #region ProgressBar

        /// <summary>
        /// When the value is set to emptyValue the progress bar will be empty.
        /// </summary>
        /// <param name="emptyValue"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ProgressBar> EmptyValue(float emptyValue)
        {
            return new ProgressBarEmptyValueModifier(emptyValue);
        }

        /// <summary>
        /// When the value is set to fullValue the progress bar will be full.
        /// </summary>
        /// <param name="fullValue"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ProgressBar> FullValue(float fullValue)
        {
            return new ProgressBarFullvalueModifier(fullValue);
        }

        #endregion

        #region ScrollBar

        /// <summary>
        /// Sets the minimum possible value of the scroll bar. Default is 0.
        /// </summary>
        /// <param name="minValue"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> MinValue(float minValue)
        {
            return new ScrollBarMinValueModifier(minValue);
        }

        /// <summary>
        /// When you scroll if you would change by less than the scroll interval skip the transaction. This is usefull for filtering out 
        /// small changes caused by the scroll wheel. Default is 0.01.
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> ScrollInterval(float interval)
        {
            return new ScrollBarIntervalModifier(interval);
        }

        /// <summary>
        /// Sets the maximum possible value of the scroll bar. Default is 1.
        /// </summary>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> MaxValue(float maxValue)
        {
            return new ScrollBarMaxValueModifier(maxValue);
        }

        /// <summary>
        /// This is the ammount that the value changes when the plus/minus buttons are pressed.
        /// </summary>
        /// <param name="incrementAmount"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> IncrementAmount(float incrementAmount)
        {
            return new ScrollBarIncrementAmountModifier(incrementAmount);
        }

        /// <summary>
        /// This is the amount the value changes when you click on the track of the scroll bar.
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PageSize(float pageSize)
        {
            return new ScrollBarPageSizeModifier(pageSize);
        }

        /// <summary>
        /// Choose the display string format for the value text.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> ValueTextFormat(string format)
        {
            return new ScrollBarValueTextFormatModifier(format);
        }

        /// <summary>
        /// Shows the value percentage text over the scroll bar.
        /// </summary>
        public static IQuickWidgetModifier<ScrollBar> ShowValueText { get; } = new ScrollBarShowValueTextModifier(true);

        /// <summary>
        /// The direction to use for the paddle at the end of the track: left or down is default and recommended otherwise strange values can occur.
        /// </summary>
        /// <param name="paddleDirection"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddleDirection(PaddleDirection paddleDirection)
        {
            return new ScrollBarPaddleDirectionModifier(paddleDirection);
        }

        /// <summary>
        /// Choose whether the paddle grows proportionally to the size of the value or whether it has a constant pixel size.
        /// </summary>
        /// <param name="paddleSizeMode"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddleSizeMode(PaddleSizeMode paddleSizeMode)
        {
            return new ScrollBarPaddleSizeModeModifier(paddleSizeMode);
        }

        /// <summary>
        /// Only effective if the <see cref="PaddleSizeMode"/> has been setup to use pixel sizing. Set the pixel size of the paddle.
        /// Default is 30.
        /// </summary>
        /// <param name="paddlePixelSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddlePixelSize(float paddlePixelSize)
        {
            return new ScrollBarPaddlePixelSize(paddlePixelSize);
        }

        /// <summary>
        /// Only effective if the <see cref="PaddleSizeMode"/> has been setup to use percent proportional sizing. 
        /// Set the percent proportional size of the paddle. This number can be thought of as a percentage out of 1. So set
        /// this to 0.5f if you want the paddle to be 50% of the scroll bar track size.
        /// Default is 0.1.
        /// </summary>
        /// <param name="paddleValueSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddleValueSize(float paddleValueSize)
        {
            return new ScrollBarPaddleValueSize(paddleValueSize);
        }

        /// <summary>
        /// Only relevant if the <see cref="PaddleSizeMode"/> has been set to percent proportional sizing. This is the
        /// minimum pixel size that the paddle can be. Usefull if <see cref="PaddleValueSize(float)"/> is too small.
        /// Default is 20.
        /// </summary>
        /// <param name="minPaddlePixelSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> MinPaddlePixelSize(float minPaddlePixelSize)
        {
            return new ScrollBarMinPaddlePixelSize(minPaddlePixelSize);
        }

        #endregion


        #region LayoutBox

        /// <summary>
        /// The size of the border around the widgets in the Layout Box.
        /// </summary>
        /// <param name="borderPadding"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> BorderPadding(Borders borderPadding)
        {
            return new LayoutBoxBorderPadding(borderPadding);
        }

        /// <summary>
        /// The size of the border around the widgets in the Layout Box.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> BorderPadding(float left, float top, float right, float bottom)
        {
            return new LayoutBoxBorderPadding(new Borders(left, top, right, bottom));
        }

        /// <summary>
        /// The size of the border around the widgets in the Layout Box.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> BorderPadding(float value)
        {
            return new LayoutBoxBorderPadding(new Borders(value));
        }

        /// <summary>
        /// The distance between widgets that go in this layout box in pixels. Horizontal padding applies between widgets layed out left to right.
        /// Vertical padding applies between widgets layed out top to bottom.
        /// </summary>
        /// <param name="widgetPadding"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> WidgetPadding(Vector2D widgetPadding)
        {
            return new LayoutBoxWidgetPadding(widgetPadding);
        }

        /// <summary>
        /// The distance between widgets that go in this layout box in pixels. Horizontal padding applies between widgets layed out left to right.
        /// Vertical padding applies between widgets layed out top to bottom.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> WidgetPadding(float x, float y)
        {
            return new LayoutBoxWidgetPadding(new Vector2D(x, y));
        }

        /// <summary>
        /// The size of the border around docked widgets in the Layout Box.
        /// </summary>
        /// <param name="dockedBorderPadding"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedBorderPadding(Borders dockedBorderPadding)
        {
            return new LayoutBoxDockedBorderPadding(dockedBorderPadding);
        }

        /// <summary>
        /// The size of the border around docked widgets in the Layout Box.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedBorderPadding(float left, float top, float right, float bottom)
        {
            return new LayoutBoxDockedBorderPadding(new Borders(left, top, right, bottom));
        }

        /// <summary>
        /// The size of the border around docked widgets in the Layout Box.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedBorderPadding(float value)
        {
            return new LayoutBoxDockedBorderPadding(new Borders(value));
        }

        /// <summary>
        /// The distance between docked widgets that go in this layout box in pixels. Horizontal padding applies between widgets layed out left to right.
        /// Vertical padding applies between widgets layed out top to bottom.
        /// </summary>
        /// <param name="dockedWidgetPadding"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedWidgetPadding(Vector2D dockedWidgetPadding)
        {
            return new LayoutBoxDockedWidgetPadding(dockedWidgetPadding);
        }

        /// <summary>
        /// The distance between docked widgets that go in this layout box in pixels. Horizontal padding applies between widgets layed out left to right.
        /// Vertical padding applies between widgets layed out top to bottom.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedWidgetPadding(float x, float y)
        {
            return new LayoutBoxDockedWidgetPadding(new Vector2D(x, y));
        }

        #endregion


        #region ScrollBox<Widget>

        /// <summary>
        /// Tell the Scroll Box whether to show the horizontal scroll bar.
        /// </summary>
        /// <param name="showHorizontal"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBox<Widget>> HorizontalScrollBar(ScrollBarShowMode showHorizontal)
        {
            return new ScrollBoxShowHorizontalModifier(showHorizontal);
        }

        /// <summary>
        /// Tell the Scroll Box whether to show the vertical scroll bar.
        /// </summary>
        /// <param name="showVertical"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBox<Widget>> VerticalScrollBar(ScrollBarShowMode showVertical)
        {
            return new ScrollBoxShowVerticalModifier(showVertical);
        }

        /// <summary>
        /// Tell the Scroll Box whether to show both scroll bars.
        /// </summary>
        /// <param name="showBoth"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBox<Widget>> ScrollBars(ScrollBarShowMode showBoth)
        {
            return new ScrollBoxShowBothModifier(showBoth);
        }

        #endregion


        #region ListBox<SelectableButton>

        /// <summary>
        /// The minimum number of widgets that must be selected at all times.
        /// </summary>
        /// <param name="minSelected"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox> MinSelected(int minSelected)
        {
            return new ListBoxMinSelectedModifier(minSelected);
        }

        /// <summary>
        /// The maximum number of widgets that may be selected at all times.
        /// </summary>
        /// <param name="maxSelected"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox> MaxSelected(int maxSelected)
        {
            return new ListBoxMaxSelectedModifier(maxSelected);
        }

        /// <summary>
        /// Determines behavior when more than MaxSelected values are selected.
        /// </summary>
        /// <param name="maxSelectedMode"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox> MaxSelectedMode(MaxSelectedMode maxSelectedMode)
        {
            return new ListBoxMaxSelectedModeModifier(maxSelectedMode);
        }

        #endregion


        #region IMenuWithIcon

        /// <summary>
        /// The sprite used for the menu icon.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<IMenuWithIcon> MenuIcon(ISprite icon)
        {
            return new MenuIconModifier(icon);
        }

        #endregion

        #region StaticWidget

        /// <summary>
        /// Removes the background image.
        /// </summary>
        public static IQuickWidgetModifier<StaticWidget> HideBackground { get; } = new StaticWidgetNineSliceFlagsModifier(NineSliceFlags.None);
        
        #endregion
    }
}
