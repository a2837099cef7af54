using System.Collections.Concurrent;
using System.Linq;
using Halfling.Geometry;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Layout;
using Halfling.Gui.Components.Menus;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Input;

namespace Halfling.Gui.Quick
{
    public static class QuickWidgetModifiers
    {
        #region Basic widget modifiers
        /// <summary>
        /// Sets the name of the <see cref="Widget"/> for debugging purposes
        /// </summary>
        /// <param name="name">Name of the stage (for debugging purposes)</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> DebugName(string name) => new WidgetNameModifier(name);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Widget.Rect"/>. This determines the
        /// <see cref="Widget.Rect"/> that the <see cref="Widget"/> wants to be given during
        /// layout. If passed a <see langword="null"/> value, then the rectangle will not
        /// be modified.
        /// </summary>
        /// <param name="rect">The widget's rect</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Rect(Rect rect) => new WidgetRectModifier(rect);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Widget.Rect"/>. This determines
        /// the <see cref="Widget.Rect"/> that the <see cref="Widget"/> wants to be given during
        /// layout.
        /// </summary>
        /// <param name="x">The widget's relative x position</param>
        /// <param name="y">The widget's relative y position</param>
        /// <param name="width">The widget's desired width</param>
        /// <param name="height">The widget's desired height</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Rect(float x, float y, float width, float height) => new WidgetRectModifier(new Rect(x, y, width, height));

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Location"/> member. This
        /// determines the <see cref="Widget.Rect"/> that the <see cref="Widget"/> wants to be
        /// given during layout.
        /// </summary>
        /// <param name="loc">The widget's desired relative location</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Location(Vector2D loc) => new WidgetLocationModifier(loc);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Location"/> member. This
        /// determines the <see cref="Widget.Rect"/> that the <see cref="Widget"/> wants to be
        /// given during layout.
        /// </summary>
        /// <param name="x">The widget's relative x position</param>
        /// <param name="y">The widget's relative y position</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Location(float x, float y) => new WidgetLocationModifier(new Vector2D(x, y));

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Size"/> member. This
        /// determines the <see cref="Widget.Rect"/> that the <see cref="Widget"/> wants to be
        /// given during layout.
        /// </summary>
        /// <param name="size">The widget's desired size</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Size(Vector2D size) => new WidgetSizeModifier(size);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Size"/> member. This
        /// determines the <see cref="Widget.Rect"/> that the <see cref="Widget"/> wants to be
        /// given during layout.
        /// </summary>
        /// <param name="width">The widget's desired width</param>
        /// <param name="height">The widget's desired width</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Size(float width, float height) => new WidgetSizeModifier(new Vector2D(width, height));

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Location"/>'s
        /// <see cref="Vector2D.X"/> member. This determines the <see cref="Widget.Rect"/> that
        /// the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="x">The widget's desired x position</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> X(float x) => new WidgetXModifier(x);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Location"/>'s
        /// <see cref="Vector2D.Y"/> member. This determines the <see cref="Widget.Rect"/> that
        /// the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="y">The widget's desired y value</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Y(float y) => new WidgetYModifier(y);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Size"/>'s
        /// <see cref="Vector2D.X"/> member. This determines the <see cref="Widget.Rect"/>
        /// that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="width">The widget's desired width</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Width(float width) => new WidgetWidthModifier(width);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Size"/>'s
        /// <see cref="Vector2D.Y"/> member. This determines the <see cref="Widget.Rect"/>
        /// that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="height">The widget's desired width</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Height(float height) => new WidgetHeightModifier(height);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Left"/>
        /// wants to be given during layout.
        /// </summary>
        /// <param name="left">The widget's desired <see cref="Widget.Rect"/> left</param>
        public static IQuickWidgetModifier<Widget> Left(float left) => new WidgetLeftModifier(left);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Right"/>, which
        /// determines the <see cref="Widget.Rect"/> that the <see cref="Widget"/> wants to be
        /// given during layout.
        /// </summary>
        /// <param name="right">The widget's desired <see cref="Widget.Rect"/> right</param>
        public static IQuickWidgetModifier<Widget> Right(float right) => new WidgetRightModifier(right);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Width"/> and
        /// <see cref="Rect.Y"/>, which determines the <see cref="Widget.Rect"/> that the
        /// <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="top">The widget's desired <see cref="Widget.Rect"/> top</param>
        public static IQuickWidgetModifier<Widget> Top(float top) => new WidgetTopModifier(top);

        /// <summary>
        /// Sets the starting <see cref="Widget"/>'s <see cref="Rect.Height"/> and
        /// <see cref="Rect.Top"/>, which determines the <see cref="Widget.Rect"/> that the
        /// <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="bottom">The widget's desired <see cref="Widget.Rect"/> bottom</param>
        public static IQuickWidgetModifier<Widget> Bottom(float bottom) => new WidgetBottomModifier(bottom);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Widget.AnchorRect"/>, and sets the widget's
        /// <see cref="Widget.DockMode"/> to <see cref="DockMode.Anchored"/>. This determines the
        /// <see cref="Rect"/> that the <see cref="Widget"/> will be anchored relative to.
        /// </summary>
        /// <param name="anchorRect">The anchoring rectangle</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> AnchorRect(Rect anchorRect) => new WidgetAnchorRectModifier(anchorRect);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Widget.PercentileRect"/>. This determines
        /// the <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileRect">The widget's percentile rect</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileRect(Rect percentileRect) => new WidgetPercentileRectModifier(percentileRect);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Widget.PercentileRect"/>. This determines
        /// the <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileX">The widget's relative percentile x position</param>
        /// <param name="percentileY">The widget's relative percentile y position</param>
        /// <param name="percentileWidth">The widget's desired percentile width</param>
        /// <param name="percentileHeight">The widget's desired percentile height</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileRect(float percentileX, float percentileY, float percentileWidth, float percentileHeight) => new WidgetPercentileRectModifier(new Rect(percentileX, percentileY, percentileWidth, percentileHeight));

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Location"/> member. This determines
        /// the <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileLoc">The widget's desired relative percentile location</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileLocation(Vector2D percentileLoc) => new WidgetPercentileLocationModifier(percentileLoc);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Location"/> member. This determines
        /// the <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileX">The widget's relative percentile x position</param>
        /// <param name="percentileY">The widget's relative percentile y position</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileLocation(float percentileX, float percentileY) => new WidgetPercentileLocationModifier(new Vector2D(percentileX, percentileY));

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Size"/> member. This determines the
        /// <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileSize">The widget's desired percentile size</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileSize(Vector2D percentileSize) => new WidgetPercentileSizeModifier(percentileSize);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Size"/> member. This determines the
        /// <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileWidth">The widget's desired percentile width</param>
        /// <param name="percentileHeight">The widget's desired percentile width</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileSize(float percentileWidth, float percentileHeight) => new WidgetPercentileSizeModifier(new Vector2D(percentileWidth, percentileHeight));

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Location"/>'s <see cref="Vector2D.X"/>
        /// member. This determines the <see cref="Rect"/> that the <see cref="Widget"/> wants to
        /// be given during layout.
        /// </summary>
        /// <param name="percentileX">The widget's desired relative percentile x position</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileX(float percentileX) => new WidgetPercentileXModifier(percentileX);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Location"/>'s <see cref="Vector2D.Y"/>
        /// member. This determines the <see cref="Rect"/> that the <see cref="Widget"/> wants to
        /// be given during layout.
        /// </summary>
        /// <param name="percentileY">The widget's desired relative percentile y position</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileY(float percentileY) => new WidgetPercentileYModifier(percentileY);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Size"/>'s <see cref="Vector2D.X"/>
        /// member. This determines the <see cref="Rect"/> that the <see cref="Widget"/> wants to
        /// be given during layout.
        /// </summary>
        /// <param name="percentileWidth">The widget's desired percentile width</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileWidth(float percentileWidth) => new WidgetPercentileWidthModifier(percentileWidth);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Size"/>'s <see cref="Vector2D.Y"/>
        /// member. This determines the <see cref="Rect"/> that the <see cref="Widget"/> wants to
        /// be given during layout.
        /// </summary>
        /// <param name="percentileHeight">The widget's desired percentile width</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileHeight(float percentileHeight) => new WidgetPercentileHeightModifier(percentileHeight);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Left"/>, which determines the
        /// <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileLeft">The widget's desired relative percentile left</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileLeft(float percentileLeft) => new WidgetPercentileLeftModifier(percentileLeft);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Right"/>, which determines the
        /// <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileRight">The widget's desired relative percentile right</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileRight(float percentileRight) => new WidgetPercentileRightModifier(percentileRight);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Top"/>, which determines the
        /// <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileTop">The widget's desired relative percentile top</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileTop(float percentileTop) => new WidgetPercentileTopModifier(percentileTop);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s <see cref="Rect.Bottom"/>, which determines the
        /// <see cref="Rect"/> that the <see cref="Widget"/> wants to be given during layout.
        /// </summary>
        /// <param name="percentileBottom">The widget's desired relative percentile bottom</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> PercentileBottom(float percentileBottom) => new WidgetPercentileBottomModifier(percentileBottom);

        /// <summary>
        /// Sets whether the <see cref="Widget"/> is enabled to receive input.
        /// </summary>
        /// <param name="inputEnabled"><see langword="true"/> to enable input, <see langword="false"/> to disable it</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> InputEnabled(bool inputEnabled) => new WidgetInputEnabledModifier(inputEnabled);

        /// <summary>
        /// Sets whether the <see cref="Widget"/> is enabled to receive input.
        /// </summary>
        public static readonly IQuickWidgetModifier<Widget> InputDisabled = new WidgetInputEnabledModifier(false);

        /// <summary>
        /// Sets how the <see cref="Widget"/> should be docked.
        /// </summary>
        /// <param name="dockMode"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Dock(DockMode dockMode) => new WidgetDockModeModifier(dockMode);

        #endregion

        #region AutoSize modifiers

        /// <summary>
        /// Sets the minimum width that the <see cref="Widget"/> can be automatically sized to.
        /// </summary>
        /// <param name="minAutoWidth"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MinAutoWidth(float minAutoWidth) => new WidgetMinAutoWidthModifier(minAutoWidth);

        /// <summary>
        /// Sets the maximum width that the <see cref="Widget"/> can be automatically sized to.
        /// </summary>
        /// <param name="maxAutoWidth"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MaxAutoWidth(float maxAutoWidth) => new WidgetMaxAutoWidthModifier(maxAutoWidth);

        /// <summary>
        /// Sets the minimum height that the <see cref="Widget"/> can be automatically sized to.
        /// </summary>
        /// <param name="minAutoHeight"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MinAutoHeight(float minAutoHeight) => new WidgetMinAutoHeightModifier(minAutoHeight);

        /// <summary>
        /// Sets the maximum height that the <see cref="Widget"/> can be automatically sized to.
        /// </summary>
        /// <param name="maxAutoHeight"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> MaxAutoHeight(float maxAutoHeight) => new WidgetMaxAutoHeightModifier(maxAutoHeight);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s auto size anchor.
        /// </summary>
        /// <param name="autoSizeAnchor"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> AutoSizeAnchor(Vector2D autoSizeAnchor) => new WidgetAutoSizeAnchorModifier(autoSizeAnchor);

        /// <summary>
        /// Sets the <see cref="Widget"/>'s auto size anchor.
        /// </summary>
        /// <param name="x">The x position, from 0 = left to 1 = right</param>
        /// <param name="y">The y position, from 0 = top to 1 = bottom</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> AutoSizeAnchor(float x, float y) => new WidgetAutoSizeAnchorModifier(new Vector2D(x, y));

        /// <summary>
        /// Sets whether the <see cref="Widget"/> can automatically resize itself horizontally.
        /// </summary>
        public static readonly IQuickWidgetModifier<Widget> AutoWidth = new WidgetAutoWidthModeModifier(AutoSizeMode.Enable);

        /// <summary>
        /// Sets whether the <see cref="Widget"/> can automatically resize itself vertically.
        /// </summary>
        public static readonly IQuickWidgetModifier<Widget> AutoHeight = new WidgetAutoHeightModeModifier(AutoSizeMode.Enable);

        /// <summary>
        /// Sets whether the <see cref="Widget"/> can automatically resize itself horizontally.
        /// </summary>
        public static readonly IQuickWidgetModifier<Widget> DisableAutoWidth = new WidgetAutoWidthModeModifier(AutoSizeMode.Disable);

        /// <summary>
        /// Sets whether the <see cref="Widget"/> can automatically resize itself vertically.
        /// </summary>
        public static readonly IQuickWidgetModifier<Widget> DisableAutoHeight = new WidgetAutoHeightModeModifier(AutoSizeMode.Disable);

        #endregion

        #region Generic background modifiers

        /// <summary>
        /// Sets the <see cref="Widget"/> to not render its background
        /// </summary>
        public static readonly IQuickWidgetModifier<Widget> HideBackground = new StaticWidgetNineSliceFlagsModifier(NineSliceFlags.None);

        #endregion

        #region Generic render modifiers

        /// <summary>
        /// Sets the <see cref="Widget"/>'s render rotation. When measuring and laying out the
        /// <see cref="Widget"/>'s children, the rotation will be factored in, and the
        /// <see cref="Widget"/>'s parent's or grandparent's layout logic will always see it as a
        /// <see cref="Rect"/> where <see cref="Rect.Top"/> &lt;= <see cref="Rect.Bottom"/> and
        /// <see cref="Rect.Left"/> &lt;= <see cref="Rect.Right"/>.
        /// </summary>
        /// <param name="rot"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> Rotation(Angle rot) => new WidgetRenderRotationModifier(rot);

        /// <summary>
        /// The current color scale of the <see cref="Widget"/>. This will be applied to all of
        /// its rendering and all rendering of its children.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> ColorScale(Graphics.Color color) => new WidgetRenderColorScaleModifier(color);

        /// <summary>
        /// The current color scale of the <see cref="Widget"/>. This will be applied to all of
        /// its rendering and all rendering of its children.
        /// </summary>
        public static IQuickWidgetModifier<Widget> ColorScale(float r, float g, float b, float a) => new WidgetRenderColorScaleModifier(new Graphics.Color(r, g, b, a));

        /// <summary>
        /// The current color scale of the <see cref="Widget"/>. This will be applied to all of
        /// its rendering and all rendering of its children.
        /// </summary>
        public static IQuickWidgetModifier<Widget> ColorScale(float r, float g, float b) => new WidgetRenderColorScaleModifier(new Graphics.Color(r, g, b, 1f));

        /// <summary>
        /// The tooltip to display when hovering over the <see cref="Widget"/>
        /// </summary>
        /// <param name="toolTip"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Widget> ToolTip(string toolTip) => new WidgetToolTipTextModifier(toolTip);

        #endregion

        #region Label modifiers

        /// <summary>
        /// The font to use for the <see cref="Label"/>'s text
        /// </summary>
        /// <param name="font">The font</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> Font(Graphics.Text.DynamicFont font) => new LabelFontModifier(font);

        /// <summary>
        /// The text color to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        /// <param name="color">The text color</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextColor(Graphics.Color color) => new LabelColorModifier(color);

        /// <summary>
        /// The text color to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        public static IQuickWidgetModifier<Label> TextColor(float r, float g, float b, float a) => new LabelColorModifier(new Graphics.Color(r, g, b, a));

        /// <summary>
        /// The text color to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        public static IQuickWidgetModifier<Label> TextColor(float r, float g, float b) => new LabelColorModifier(new Graphics.Color(r, g, b, 1f));

        /// <summary>
        /// The text background color to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        /// <param name="backgroundColor">The text background color</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextBackgroundColor(Graphics.Color backgroundColor) => new LabelBackgroundColorModifier(backgroundColor);

        /// <summary>
        /// The text background color to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        public static IQuickWidgetModifier<Label> TextBackgroundColor(float r, float g, float b, float a) => new LabelBackgroundColorModifier(new Graphics.Color(r, g, b, a));

        /// <summary>
        /// The text background color to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        public static IQuickWidgetModifier<Label> TextBackgroundColor(float r, float g, float b) => new LabelBackgroundColorModifier(new Graphics.Color(r, g, b, 1f));

        /// <summary>
        /// The font size to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        /// <param name="fontSize">The font size</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> FontSize(int fontSize) => new LabelFontSizeModifier(fontSize);

        /// <summary>
        /// The font style to use when rendering the <see cref="Label"/>'s text
        /// </summary>
        /// <param name="fontStyle">The font style</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> FontStyle(Graphics.Text.FontStyle fontStyle) => new LabelFontStyleModifier(fontStyle);

        /// <summary>
        /// Sets whether the text in the <see cref="Label"/> is in <b>Bold</b>
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> Bold = new LabelBoldModifier(true);

        /// <summary>
        /// Sets whether the text in the <see cref="Label"/> is in <i>Italics</i>
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> Italic = new LabelItalicModifier(true);

        /// <summary>
        /// Sets whether the text in the <see cref="Label"/> is <u>Underlined</u>
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> Underline = new LabelUnderlineModifier(true);

        /// <summary>
        /// Sets whether the text in the <see cref="Label"/> is <s>Struikethon</s>
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> Strikeout = new LabelStrikeoutModifier(true);

        /// <summary>
        /// Sets how the <see cref="Label"/>'s text should be horizontally aligned
        /// </summary>
        /// <param name="hAlignment">The horizontal alignment</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextHAlignment(Graphics.Text.HAlignment hAlignment) => new LabelHAlignmentModifier(hAlignment);

        /// <summary>
        /// Sets how the <see cref="Label"/>'s text should be vertically aligned
        /// </summary>
        /// <param name="vAlignment">The vertical alignment</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextVAlignment(Graphics.Text.VAlignment vAlignment) => new LabelVAlignmentModifier(vAlignment);

        /// <summary>
        /// Aligns the <see cref="Label"/>'s text to the left
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> TextAlignLeft = new LabelHAlignmentModifier(Graphics.Text.HAlignment.Left);

        /// <summary>
        /// Centers the <see cref="Label"/>'s text horizontally
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> TextCenterHorizontal = new LabelHAlignmentModifier(Graphics.Text.HAlignment.Center);

        /// <summary>
        /// Aligns the <see cref="Label"/>'s text to the right
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> TextAlignRight = new LabelHAlignmentModifier(Graphics.Text.HAlignment.Right);

        /// <summary>
        /// Aligns the <see cref="Label"/>'s text to the top
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> TextAlignTop = new LabelVAlignmentModifier(Graphics.Text.VAlignment.Top);

        /// <summary>
        /// Centers the <see cref="Label"/>'s text vertically
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> TextCenterVertical = new LabelVAlignmentModifier(Graphics.Text.VAlignment.Center);

        /// <summary>
        /// Aligns the <see cref="Label"/>'s text to the bottom
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> TextAlignBotton = new LabelVAlignmentModifier(Graphics.Text.VAlignment.Bottom);

        /// <summary>
        /// The padding to apply to the <see cref="Label"/>'s text
        /// </summary>
        /// <param name="textPadding">The padding</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Label> TextPadding(Borders textPadding) => new LabelPaddingModifier(textPadding);

        /// <summary>
        /// The padding to apply to the <see cref="Label"/>'s text
        /// </summary>
        public static IQuickWidgetModifier<Label> TextPadding(float left, float top, float right, float bottom) => new LabelPaddingModifier(new Borders(left, top, right, bottom));

        /// <summary>
        /// The padding to apply to the <see cref="Label"/>'s text
        /// </summary>
        public static IQuickWidgetModifier<Label> TextPadding(float textPadding) => new LabelPaddingModifier(new Borders(textPadding));

        /// <summary>
        /// The area to wrap the <see cref="Label"/>'s text within
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> WrapText = new LabelOversizeModeModifier(Graphics.Text.OversizeMode.Wrap);

        /// <summary>
        /// What to do if the <see cref="Label"/>'s text is too large. Will shrink the text.
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> ShrinkText = new LabelOversizeModeModifier(Graphics.Text.OversizeMode.Shrink);

        /// <summary>
        /// What to do if the <see cref="Label"/>'s text is too large. Will clip the text, using
        /// the <see cref="Widget.Rect"/> as the clipping box.
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> ClipText = new LabelClipModifier(true);

        /// <summary>
        /// Allows the <see cref="Label"/> to render text with XML formatting
        /// </summary>
        public static readonly IQuickWidgetModifier<Label> XmlFormatting = new LabelXmlFormattingModifier(true);
        #endregion

        #region Image modifiers

        /// <summary>
        /// The desired size to use
        /// </summary>
        /// <param name="desiredSize"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<IImageWidget> DesiredImageSize(Vector2D desiredSize) => new ImageDesiredSizeModifier(desiredSize);

        /// <summary>
        /// The desired sprite scale mode to use
        /// </summary>
        /// <param name="scaleMode"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<IImageWidget> ImageScaleMode(SpriteScaleMode scaleMode) => new ImageScaleModeModifier(scaleMode);

        /// <summary>
        /// If <see langword="true"/>, then the image will be clipped to within its
        /// <see cref="Widget.Rect"/> when it is rendered.
        /// </summary>
        public static readonly IQuickWidgetModifier<IImageWidget> ClipImage = new ImageClippedModifier(true);
        #endregion

        #region Button modifiers

        /// <summary>
        /// Sets the hotkey to use
        /// </summary>
        /// <param name="hotkey"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<Button> Hotkey(IInputButton hotkey) => new ButtonHotkeyModifier(hotkey);

        /// <summary>
        /// Sets the hotkey to use
        /// </summary>
        /// <param name="key"></param>
        /// <param name="exclusiveModifiers"></param>
        public static IQuickWidgetModifier<Button> Hotkey(Key key, bool exclusiveModifiers = true) => Hotkey(new Key[] { key }, exclusiveModifiers);

        /// <summary>
        /// Sets the hotkey to use
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        /// <param name="exclusiveModifiers"></param>
        public static IQuickWidgetModifier<Button> Hotkey(Key key1, Key key2, bool exclusiveModifiers = true) => Hotkey(new Key[] { key1, key2 }, exclusiveModifiers);

        /// <summary>
        /// Sets the hotkey to use
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        /// <param name="key3"></param>
        /// <param name="exclusiveModifiers"></param>
        public static IQuickWidgetModifier<Button> Hotkey(Key key1, Key key2, Key key3, bool exclusiveModifiers = true) => Hotkey(new Key[] { key1, key2, key3 }, exclusiveModifiers);

        /// <summary>
        /// Sets the hotkey to use
        /// </summary>
        /// <param name="keys"></param>
        public static IQuickWidgetModifier<Button> Hotkey(params Key[] keys) => Hotkey(keys, true);

        /// <summary>
        /// Sets the hotkey to use
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="exclusiveModifiers"></param>
        public static IQuickWidgetModifier<Button> Hotkey(Key[] keys, bool exclusiveModifiers = true)
        {
            HotkeyKey hk = new HotkeyKey(keys, exclusiveModifiers);
            InputButton hotkey = s_hotkeys.GetOrAdd(hk, hk2 => App.Keyboard.CreateHotkey(hk2.Keys, hk2.ExclusiveModifiers));
            return new ButtonHotkeyModifier(hotkey);
        }

        private static readonly ConcurrentDictionary<HotkeyKey, InputButton> s_hotkeys = new ConcurrentDictionary<HotkeyKey, InputButton>();


        private struct HotkeyKey
        {
            public HotkeyKey(Key[] keys, bool exclusiveModifiers)
            {
                Keys = keys;
                ExclusiveModifiers = exclusiveModifiers;
            }

            public Key[] Keys { get; }

            public bool ExclusiveModifiers { get; }

            public bool Equals(HotkeyKey other)
            {
                return Keys.SequenceEqual(other.Keys)
                       && ExclusiveModifiers == other.ExclusiveModifiers;
            }

            public override bool Equals(object obj)
            {
                return obj is HotkeyKey key
                       && Equals(key);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = 397 * ExclusiveModifiers.GetHashCode();
                    if (Keys != null)
                    {
                        foreach (var k in Keys)
                        {
                            hashCode = (hashCode * 31) + k.GetHashCode();
                        }
                    }

                    return hashCode;
                }
            }
        }
        #endregion

        #region TextEdit modifiers

        /// <summary>
        /// Sets the <see cref="TextEditField"/>'s maximum text length
        /// </summary>
        /// <param name="maxTextLength"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<TextEditField> MaxTextLength(int maxTextLength) => new TextEditMaxLengthModifier(maxTextLength);

        /// <summary>
        /// Sets the <see cref="TextEditField"/>'s character filter mode
        /// </summary>
        /// <param name="charFilter"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<TextEditField> CharFilter(CharFilter charFilter) => new TextEditCharFilter(charFilter);
        #endregion

        #region Progress bar modifiers

        /// <summary>
        /// Sets the <see cref="ProgressBar"/>'s value that indicates the bar is empty
        /// </summary>
        /// <param name="emptyValue">The empty value</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ProgressBar> EmptyValue(float emptyValue) => new ProgressBarEmptyValueModifier(emptyValue);

        /// <summary>
        /// Sets the <see cref="ProgressBar"/>'s value that indicates the bar is full
        /// </summary>
        /// <param name="fullValue">The full value</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ProgressBar> FullValue(float fullValue) => new ProgressBarFullvalueModifier(fullValue);

        #endregion

        #region ScrollBar modifiers

        /// <summary>
        /// Sets the <see cref="ScrollBar"/>'s minimum value
        /// </summary>
        /// <param name="minValue">The minimum value</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> MinValue(float minValue) => new ScrollBarMinValueModifier(minValue);

        /// <summary>
        /// Sets the <see cref="ScrollBar"/>'s scroll interval
        /// </summary>
        /// <param name="interval">The scroll interval</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> ScrollInterval(float interval) => new ScrollBarIntervalModifier(interval);

        /// <summary>
        /// <para>Sets the <see cref="ScrollBar"/>'s maximum value. This value can be accessed
        /// from the <see cref="ScrollBar.MaxValue"/> member. If
        /// <see cref="ScrollBar.ValueTextFormat"/> contains <c>&lt;Max&gt;</c> in its definition,
        /// then it will show this value in place of the <c>&lt;Max&gt;</c> tag.</para>
        /// </summary>
        /// <param name="maxValue">The maximum value</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> MaxValue(float maxValue) => new ScrollBarMaxValueModifier(maxValue);

        /// <summary>
        /// <para>Sets the <see cref="ScrollBar"/>'s increment amount. This value can be accessed
        /// from the <see cref="ScrollBar.IncrementAmount"/> member. If
        /// <see cref="ScrollBar.ValueTextFormat"/> contains <c>&lt;Increment&gt;</c> in its
        /// definition, then it will show this value in place of the <c>&lt;Increment&gt;</c>
        /// tag.</para>
        /// </summary>
        /// <param name="incrementAmount">The increment amount</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> IncrementAmount(float incrementAmount) => new ScrollBarIncrementAmountModifier(incrementAmount);

        /// <summary>
        /// <para>Sets the <see cref="ScrollBar"/>'s page size. This value can be accessed
        /// from the <see cref="ScrollBar.PageSize"/> member. If
        /// <see cref="ScrollBar.ValueTextFormat"/> contains <c>&lt;Page&gt;</c> in its
        /// definition, then it will show this value in place of the <c>&lt;Page&gt;</c>
        /// tag.</para>
        /// </summary>
        /// <param name="pageSize">The page size</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PageSize(float pageSize) => new ScrollBarPageSizeModifier(pageSize);

        /// <summary>
        /// Whether to show the <see cref="ScrollBar.ValueText"/> on the
        /// <see cref="ScrollBar"/>
        /// </summary>
        public static readonly IQuickWidgetModifier<ScrollBar> ShowValueText = new ScrollBarShowValueTextModifier(true);

        /// <summary>
        /// The format to use when displaying the <see cref="ScrollBar.ValueText"/>. The
        /// <see cref="ScrollBar.Value"/>, <see cref="ScrollBar.MinValue"/>,
        /// <see cref="ScrollBar.MaxValue"/>, <see cref="ScrollBar.IncrementAmount"/>, and
        /// <see cref="ScrollBar.PageSize"/> can be set to be displayed here using <c>&lt;Val&gt;</c>,
        /// <c>&lt;Min&gt;</c>, <c>&lt;Max&gt;</c>, <c>&lt;Increment&gt;</c>, and
        /// <c>&lt;Page&gt;</c> as keywords to show or substitute in place of actual values. 
        /// </summary>
        /// <param name="format">The format to use for displaying text</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> ValueTextFormat(string format) => new ScrollBarValueTextFormatModifier(format);

        /// <summary>
        /// Sets the <see cref="ScrollBar"/>'s paddle button direction
        /// </summary>
        /// <param name="paddleDirection">The paddle button direction</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddleDirection(PaddleDirection paddleDirection) => new ScrollBarPaddleDirectionModifier(paddleDirection);

        /// <summary>
        /// Sets the <see cref="ScrollBar"/>'s paddle size mode. If
        /// <see cref="Gui.PaddleSizeMode.Pixels"/> is used, then the size will be fixed and the
        /// value can be set with
        /// <see cref="PaddlePixelSize(float)"/>. If
        /// <see cref="Gui.PaddleSizeMode.Value"/> is used, then the size will be in terms of
        /// moving a portion of the value range covered by the <see cref="ScrollBar"/> and the
        /// value can be set with <see cref="PaddleValueSize(float)"/>. If
        /// <see cref="Gui.PaddleSizeMode.Size"/> is used, then the size will be in terms of the
        /// size of the <see cref="ScrollBar"/> and the value can be set with a future modifier.
        /// </summary>
        /// <param name="paddleSizeMode">The paddle button size mode</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddleSizeMode(Gui.PaddleSizeMode paddleSizeMode) => new ScrollBarPaddleSizeModeModifier(paddleSizeMode);

        /// <summary>
        /// Sets the <see cref="ScrollBar"/>'s paddle button size when
        /// <see cref="Gui.PaddleSizeMode.Pixels"/> is the paddle size mode.
        /// </summary>
        /// <param name="paddlePixelSize">The paddle button size in pixels</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddlePixelSize(float paddlePixelSize) => new ScrollBarPaddlePixelSize(paddlePixelSize);

        /// <summary>
        /// Sets the <see cref="ScrollBar"/>'s paddle button size when
        /// <see cref="Gui.PaddleSizeMode.Value"/> is the paddle size mode.
        /// </summary>
        /// <param name="paddleValueSize">The paddle button size in terms of value range</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> PaddleValueSize(float paddleValueSize) => new ScrollBarPaddleValueSize(paddleValueSize);

        /// <summary>
        /// Sets the <see cref="ScrollBar"/>'s minimum required paddle button size in pixels
        /// </summary>
        /// <param name="minPaddlePixelSize">The minimum required pixel size</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBar> MinPaddlePixelSize(float minPaddlePixelSize) => new ScrollBarMinPaddlePixelSize(minPaddlePixelSize);

        #endregion

        #region LayoutBox modifiers

        /// <summary>
        /// Sets the border padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <param name="borderPadding">The border padding</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> BorderPadding(Borders borderPadding) => new LayoutBoxBorderPadding(borderPadding);

        /// <summary>
        /// Sets the border padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> BorderPadding(float left, float top, float right, float bottom) => new LayoutBoxBorderPadding(new Borders(left, top, right, bottom));

        /// <summary>
        /// Sets the border padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> BorderPadding(float value) => new LayoutBoxBorderPadding(new Borders(value));

        /// <summary>
        /// Sets the non-docked widget padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <param name="widgetPadding">The widget padding</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> WidgetPadding(Vector2D widgetPadding) => new LayoutBoxWidgetPadding(widgetPadding);

        /// <summary>
        /// Sets the non-docked widget padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> WidgetPadding(float x, float y) => new LayoutBoxWidgetPadding(new Vector2D(x, y));

        /// <summary>
        /// Sets the docked border padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <param name="dockedBorderPadding">The docked border padding</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedBorderPadding(Borders dockedBorderPadding) => new LayoutBoxDockedBorderPadding(dockedBorderPadding);

        /// <summary>
        /// Sets the docked border padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedBorderPadding(float left, float top, float right, float bottom) => new LayoutBoxDockedBorderPadding(new Borders(left, top, right, bottom));

        /// <summary>
        /// Sets the docked border padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedBorderPadding(float value) => new LayoutBoxDockedBorderPadding(new Borders(value));

        /// <summary>
        /// Sets the docked widget padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <param name="dockedWidgetPadding">The docked widget padding</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedWidgetPadding(Vector2D dockedWidgetPadding) => new LayoutBoxDockedWidgetPadding(dockedWidgetPadding);

        /// <summary>
        /// Sets the docked widget padding for a <see cref="LayoutBox{TParent,TChild}"/>
        /// </summary>
        /// <returns></returns>
        public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> DockedWidgetPadding(float x, float y) => new LayoutBoxDockedWidgetPadding(new Vector2D(x, y));

        #endregion

        #region ScrollBox modifiers

        /// <summary>
        /// Whether the <see cref="ScrollBox{T}"/> should show the horizontal
        /// <see cref="ScrollBar"/>.
        /// </summary>
        /// <param name="showHorizontal">The show mode for the horizontal scroll bar</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBox<Widget>> HorizontalScrollBar(ScrollBarShowMode showHorizontal) => new ScrollBoxShowHorizontalModifier(showHorizontal);

        /// <summary>
        /// Whether the <see cref="ScrollBox{T}"/> should show the vertical
        /// <see cref="ScrollBar"/>.
        /// </summary>
        /// <param name="showVertical">The show mode for the vertical scroll bar</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBox<Widget>> VerticalScrollBar(ScrollBarShowMode showVertical) => new ScrollBoxShowVerticalModifier(showVertical);

        /// <summary>
        /// Whether the <see cref="ScrollBox{T}"/> should show the horizontal and vertical
        /// <see cref="ScrollBar"/>s.
        /// </summary>
        /// <param name="showBoth">The show mode for the scroll bars</param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ScrollBox<Widget>> ScrollBars(ScrollBarShowMode showBoth) => new ScrollBoxShowBothModifier(showBoth);

        #endregion

        #region ListBox modifiers

        /// <summary>
        /// Sets the minimum number of <see cref="SelectableButton"/>s that must be selected at a time
        /// </summary>
        /// <param name="minSelected"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox> MinSelected(int minSelected) => new ListBoxMinSelectedModifier(minSelected);

        /// <summary>
        /// Sets the maximum number of <see cref="SelectableButton"/>s that can be selected at a time
        /// </summary>
        /// <param name="maxSelected"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox> MaxSelected(int maxSelected) => new ListBoxMaxSelectedModifier(maxSelected);

        /// <summary>
        /// The action to take when reaching the maximum allowable number of selected items
        /// </summary>
        /// <param name="maxSelectedMode"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<ListBox<SelectableButton>.IHasListBox> MaxSelectedMode(Gui.MaxSelectedMode maxSelectedMode) => new ListBoxMaxSelectedModeModifier(maxSelectedMode);

        #endregion

        #region Menu modifiers

        /// <summary>
        /// The icon to display for the menu
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static IQuickWidgetModifier<IMenuWithIcon> MenuIcon(Graphics.ISprite icon) => new MenuIconModifier(icon);

        #endregion
    }
}
