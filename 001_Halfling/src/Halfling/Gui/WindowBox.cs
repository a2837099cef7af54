using System;
using Halfling.Gui.Components.Dock;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Sizing;
using Halfling.Serialization;
using Halfling.Geometry;
using Halfling.Gui.Components.Windows;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.ResourceAssignment;
using Halfling.Graphics;

namespace Halfling.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class WindowBox : WindowBox<Widget>
    {

        #region Statics

        /// <summary>
        /// A Resizable, Draggable ScrollBox which shows a title, close button and scrollbars
        /// </summary>
        public static new WindowBox Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new WindowBox(null);
                    p_default.CopySettingsFrom<Widget>(ScrollBox.Default);
                    p_default.NineSlice.Borders = new Borders(6);

                    //Title Box

                    p_default.TitleBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.TitleBox.Name = nameof(TitleBox);
                    p_default.TitleBox.DockMode = DockMode.Top;
                    p_default.TitleBox.Height = 32;
                    p_default.TitleBox.NineSlice.Flags = NineSliceFlags.Center;
                    p_default.TitleBox.NineSlice.CenterSprite.VertexColor = new Graphics.Color(0, 0, 0, 0.4f);

                    //Title Label

                    p_default.TitleLabel.CopySettingsFrom(Label.Default);
                    p_default.TitleLabel.Name = nameof(TitleLabel);
                    p_default.TitleLabel.AnchorRect = AnchorPresets.Fill;
                    p_default.TitleLabel.Text = "Window Box Title";
                    p_default.TitleLabel.TextRenderer.OversizeMode = OversizeMode.None;

                    //Close Button

                    p_default.CloseButton.CopySettingsFrom(Button.Default);
                    p_default.CloseButton.Name = nameof(CloseButton);
                    p_default.CloseButton.DockMode = DockMode.Right;
                    p_default.CloseButton.Width = 32;
                    p_default.CloseButton.Text = "X";
                    p_default.CloseButton.StateNormalTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    p_default.CloseButton.StateHighlightedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    p_default.CloseButton.StatePressedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    p_default.CloseButton.StateDisabledTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    p_default.CloseButton.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_default.CloseButton.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.CloseButton.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.CloseButton.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

                    //Resize Control

                    var lrResizeCursor = App.Window.Cursors.GetOSCursor(Windows.OSCursor.SizeWE);
                    var udResizeCursor = App.Window.Cursors.GetOSCursor(Windows.OSCursor.SizeNS);
                    var dResizeCursor = App.Window.Cursors.GetOSCursor(Windows.OSCursor.SizeNWSE);
                    var uResizeCursor = App.Window.Cursors.GetOSCursor(Windows.OSCursor.SizeNESW);

                    p_default.ResizeController.ResizeLeftCursor = lrResizeCursor;
                    p_default.ResizeController.ResizeRightCursor = lrResizeCursor;
                    p_default.ResizeController.ResizeTopCursor = udResizeCursor;
                    p_default.ResizeController.ResizeBottomCursor = udResizeCursor;
                    p_default.ResizeController.ResizeTopLeftCursor = dResizeCursor;
                    p_default.ResizeController.ResizeBottomRightCursor = dResizeCursor;
                    p_default.ResizeController.ResizeTopRightCursor = uResizeCursor;
                    p_default.ResizeController.ResizeBottomLeftCursor = uResizeCursor;

                    p_default.ResizeController.MinSize = new Vector2D(100, 100);

                    //Scrollbars

                    p_default.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
                    p_default.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
                    p_default.HorizontalScrollBar.SelfActive = false;
                    p_default.VerticalScrollBar.SelfActive = false;

                    //Other

                    p_default.AutoClose = true;

                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="WindowBox"/>
        /// </summary>
        /// <param name="copySettingsFrom">If not null, the newly created <see cref="WindowBox"/>'s settings will be a copy of these settings</param>
        public WindowBox(WindowBox copySettingsFrom) : base(copySettingsFrom)
        {
        }

        /// <inheritdoc cref="WindowBox(WindowBox)"/>
        public WindowBox() : base(Default)
        {
        }

        #endregion


    }

    /// <summary>
    /// A Resizable, Draggable ScrollBox which shows a title, close button and scrollbars
    /// </summary>
    /// <typeparam name="TChild">The type of the Widget which may be assigned</typeparam>
    [ReflectiveSerialization(Explicit = true)]
    public class WindowBox<TChild> : ScrollBox<TChild> where TChild : Widget
    {

        #region Properties

        /// <summary>
        /// Title bar which <see cref="TitleLabel"/> and <see cref="CloseButton"/> reside in.
        /// </summary>
        public LayoutBox TitleBox { get; private set; }

        /// <summary>
        /// <see cref="Label"/> shown within the <see cref="TitleBox"/>
        /// </summary>
        public Label TitleLabel { get; private set; }

        /// <summary>
        /// Gets or Sets the Text displayed by the <see cref="TitleLabel"/>
        /// </summary>
        [Serialize(Optional = true)]
        public string TitleText
        {
            get => TitleLabel.Text;
            set => TitleLabel.Text = value;
        }

        /// <summary>
        /// Gets or Sets the text provided by the <see cref="TitleLabel"/>
        /// </summary>
        [Serialize(Optional = true)]
        public ITextProvider TitleTextProvider
        {
            get => TitleLabel.TextProvider;
            set => TitleLabel.TextProvider = value;
        }

        /// <summary>
        /// Small <see cref="Button"/> docked to the right side of the <see cref="TitleBox"/> which auto closes the <see cref="WindowBox"/>.
        /// </summary>
        public Button CloseButton { get; private set; }

        /// <summary>
        /// <see cref="WidgetDragController"/> which allows the <see cref="WindowBox"/> to be dragged by <see cref="TitleLabel"/>
        /// </summary>
        public WidgetDragController DragController { get; private set; }

        /// <summary>
        /// <see cref="WidgetResizeController"/> which allows the <see cref="WindowBox"/> to be resized by dragging its edges.
        /// </summary>
        public WidgetResizeController ResizeController { get; private set; }

        /// <summary>
        /// <see cref="WidgetRaiseController"/> which raises the <see cref="WindowBox"/> to the top of the <see cref="Widget.Children"/>'s <see cref="Widget"/> ordering when clicked on.
        /// </summary>
        public WidgetRaiseController RaiseController { get; private set; }

        /// <summary>
        /// Gets or Sets if the <see cref="WindowBox{TChild}"/> should close itself when <see cref="CloseButton"/> is clicked.
        /// </summary>
        [Serialize(Optional = true)]
        public bool AutoClose { get; set; }

        /// <summary>
        /// Sets the <see cref="IRectProvider"/> used by both the <see cref="DragController"/> and the <see cref="ResizeController"/>.
        /// </summary>
        public IRectProvider BoundsProvider
        {
            set
            {
                DragController.BoundsProvider = value;
                ResizeController.BoundsProvider = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="WindowBox"/>
        /// </summary>
        /// <param name="copySettingsFrom">If not null, the newly created <see cref="WindowBox"/>'s settings will be a copy of these settings</param>
        public WindowBox(WindowBox<TChild> copySettingsFrom) : base((ScrollBox<TChild>)null)
        {
            //Title Box.
            TitleBox = new LayoutBox(null);
            DockedChildren.Insert(0, TitleBox);

            //Title Label.
            TitleLabel = new Label(null);
            TitleBox.AddChild(TitleLabel);

            //Close Button
            CloseButton = new Button(null);
            CloseButton.Clicked += OnCloseClicked;
            TitleBox.DockedChildren.Add(CloseButton);

            //Drag Controller. TitleLabel is the only draggable portion of the WindowBox
            DragController = new WidgetDragController(this);
            TitleLabel.Components.Add(DragController);

            //Resize Controller.
            ResizeController = new WidgetResizeController(this, NineSlice, this);
            Components.Add(ResizeController);

            //Raise Controller.
            RaiseController = new WidgetRaiseController();
            Components.Add(RaiseController);

            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="WindowBox(WindowBox)"/>
        public WindowBox(WindowBox copySettingsFrom) : this((WindowBox<TChild>)null)
        {
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="WindowBox(WindowBox)"/>
        public WindowBox() : this(WindowBox.Default)
        {
        }

        #endregion

        /// <summary>
        /// Copies all settings from another <see cref="WindowBox{TChild}"/>
        /// </summary>
        public void CopySettingsFrom<T>(WindowBox<T> other) where T : Widget
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            DoCopySettingsFrom(base.CopySettingsFrom<T>, other, () =>
            {
                //Title Box

                TitleBox.CopySettingsFrom(other.TitleBox);

                //Title Label

                TitleLabel.CopySettingsFrom(other.TitleLabel);

                //Close Button

                CloseButton.CopySettingsFrom(other.CloseButton);

                //Drag Controller

                DragController.CopySettingsFrom(other.DragController);

                //Resize Controller

                ResizeController.CopySettingsFrom(other.ResizeController);

                //Raise Controller

                RaiseController.CopySettingsFrom(other.RaiseController);

                //Other

                AutoClose = other.AutoClose;
            });
        }

        #region Event Handling

        /// <summary>
        /// Called when the <see cref="CloseButton"/> is clicked
        /// </summary>
        protected virtual void OnCloseClicked(object sender, EventArgs args)
        {
            if (AutoClose)
                SelfActive = false;
        }

        #endregion
    }

}
