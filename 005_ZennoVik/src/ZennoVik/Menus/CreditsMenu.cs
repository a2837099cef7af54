/*
 * Builds a credits screen: a background scene, a scroll box filled from the credits file, and a
 * close button bound to Escape. The constructor reads the file once and turns each line into
 * either one label or a two-column row, all with XML formatting on. Input then advances the hidden
 * vertical scroll bar on every call, so the list scrolls on its own until the value is clamped at
 * its end. The button or Escape pops this state off the director.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Timing;
using System.IO;
using HAlignment = Halfling.Graphics.Text.HAlignment;

namespace ZennoVik.Menus
{
    class CreditsMenu : GuiRoot
    {
        #region Fields

        /// <summary>
        /// The list of credit rows, kept as a field because Input moves its scroll bar after
        /// construction.
        /// </summary>
        private readonly ScrollBox _creditsBox;

        #endregion // Fields

        #region Constructors

        public CreditsMenu()
            : base(null, true)
        {
            // Background
            var background = new MenuBackground(ZennoVikApp.Rules.Game.Backgrounds.GetStyleByID(ZennoVikApp.Rules.Menus.CreditsBackgroundID));
            AddChild(background);

            // Create the credits box
            _creditsBox = new ScrollBox();
            _creditsBox.NineSlice.Flags = NineSliceFlags.None;
            // Spans the full width and sits at half height; auto-sizing lets its height follow the
            // content, bounded by the root widget and centred on that anchor.
            _creditsBox.AnchorRect = new Rect(0, 0.5f, 1, 0);
            _creditsBox.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
            _creditsBox.AutoSize.Anchor = new Vector2D(0.5f, 0.5f);
            _creditsBox.AutoSize.Bounds = RootWidget;
            _creditsBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            _creditsBox.Children.WidgetPadding = new Vector2D(0, 4);
            _creditsBox.Children.BorderPadding = new Borders(25, 100, 25, 100);
            _creditsBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Conditional;
            // The vertical bar is never shown and has zero width, yet its value still drives the
            // automatic scroll in Input.
            _creditsBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
            _creditsBox.VerticalScrollBar.Width = 0;
            AddChild(_creditsBox);

            // Read the credits file and add the entries in
            foreach (string line in File.ReadLines(Paths.CreditsFile))
            {
                // Only the first two '|' fields are used: for "Music | Composer" the left label
                // shows "Music" and the right one "Composer". Split always returns at least one
                // element, so a line without '|', even a blank one, becomes a single label.
                var split = line.Split('|');
                if (split.Length <= 1)
                {
                    // Single label
                    var label = new Label();
                    label.Text = line.Trim();
                    label.TextRenderer.XmlFormatting = true;
                    label.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
                    _creditsBox.AddChild(label);
                }
                else
                {
                    // Multiple labels, put them in a simple...simple box
                    var box = new SimpleBox();
                    box.NineSlice.Flags = NineSliceFlags.None;
                    box.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
                    _creditsBox.AddChild(box);

                    var left = new Label();
                    left.Text = split[0].Trim();
                    left.TextRenderer.HAlignment = HAlignment.Right;
                    left.TextRenderer.XmlFormatting = true;
                    // Each label takes half of the row; the -10 and 10 edge offsets keep a gap
                    // between the two texts at the middle.
                    left.PercentileRect = new Rect(0, 0, 50, 100);
                    left.Right = -10;
                    left.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
                    box.AddChild(left);

                    var right = new Label();
                    right.Text = split[1].Trim();
                    right.TextRenderer.HAlignment = HAlignment.Left;
                    right.TextRenderer.XmlFormatting = true;
                    right.PercentileRect = new Rect(50, 0, 50, 100);
                    right.Left = 10;
                    right.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
                    box.AddChild(right);
                }
            }

            // Close, back button
            var backBtn = new Button();
            backBtn.AnchorRect = AnchorPresets.TopRight;
            backBtn.Rect = new Rect(-40, 8, 32, 32);
            backBtn.Text = "X";
            backBtn.Hotkey = App.Keyboard.CreateHotkey(ViKey.Escape);
            backBtn.Clicked += (a, b) => App.Director.PopState(this);
            AddChild(backBtn);
        }

        #endregion // Constructors

        #region Methods

        public override void Input()
        {
            _creditsBox.VerticalScrollBar.Interval = 0;
            // Scrolls 20 units per second of frame time, so a 0.05 s frame adds 1; ClampValue then
            // keeps the value inside the scroll bar's range.
            _creditsBox.VerticalScrollBar.Value += (float)App.Clock.DeltaTime * 20;
            _creditsBox.VerticalScrollBar.ClampValue();
            base.Input();
        }

        #endregion // Methods
    }
}
