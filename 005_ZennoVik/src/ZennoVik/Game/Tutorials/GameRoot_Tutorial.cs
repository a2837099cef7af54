/*
 * Builds the tutorial pages shown in game and holds the deserialized rules that define them. Each
 * TutorialPageRules keeps its display state in Settings rather than in a field, and UpdateState
 * promotes a page from NotShown to NotSeen once its optional script condition passes.
 * ToggledTutorialPage pairs a header button with a TutorialPageBox: selecting the button marks the
 * page Seen and reveals the box, which lays out each entry as text, image or both. Either hide
 * button sets the page to Hidden, after a one-time confirmation dialog.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Dialogs;
using Halfling.Gui.Triggers.TweenTriggers;
using Halfling.Serialization;
using Microsoft.Scripting.Hosting;
using System;
using Graphics = Halfling.Graphics;
using Geometry = Halfling.Geometry;
using Toggles = Halfling.Gui.Components.Toggles;

namespace ZennoVik.Game.Tutorials
{
    using Gui = Halfling.Gui;

    /// <summary>
    /// Collapsible panel for one page: a header button on top and the page content below, stacked
    /// by StretchTopToBottom in the order they are added.
    /// </summary>
    internal class ToggledTutorialPage : LayoutBox
    {
        private readonly TutorialPageRules _page;

        public ToggledTutorialPage(TutorialPageRules page, SelectionManager selectionManager, bool enableHideButton)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (selectionManager == null)
                throw new ArgumentNullException(nameof(selectionManager));

            _page = page;
            AutoSize.AutoWidthMode = AutoSizeMode.Fit;
            AutoSize.AutoHeightMode = AutoSizeMode.Fit;
            NineSlice.Flags = Gui.NineSliceFlags.TopOutline | Gui.NineSliceFlags.RightOutline | Gui.NineSliceFlags.BottomOutline | Gui.NineSliceFlags.LeftOutline;
            Children.LayoutAlgorithm = Gui.LayoutAlgorithms.StretchTopToBottom;

            var headerBox = new Gui.LayoutBox();
            headerBox.NineSlice.Flags = Gui.NineSliceFlags.None;
            headerBox.AutoSize.AutoWidthMode = AutoSizeMode.Fit;
            headerBox.AutoSize.AutoHeightMode = AutoSizeMode.Fit;
            headerBox.Children.LayoutAlgorithm = Gui.LayoutAlgorithms.StretchTopToBottom;
            Children.Add(headerBox);

            var headerButton = new TutorialButton(page);
            headerButton.SelectionController.SelectionManager = selectionManager;
            // Only a NotSeen page moves to Seen here, so selecting a Hidden or NotShown page
            // leaves its state alone.
            headerButton.Selected += (a, b) =>
            {
                if (page.State == TutorialPageState.NotSeen)
                    page.State = TutorialPageState.Seen;
            };
            headerBox.AddChild(headerButton);

            // The "X" button is docked to the right of the header; a second "Got It!" button is
            // added inside the page box further down, and both call OnHideClicked.
            if (enableHideButton)
            {
                var hideButton = new Gui.Button();
                hideButton.Width = 28;
                hideButton.DockMode = Gui.DockMode.Right;
                hideButton.Text = "X";
                hideButton.StateNormalTextRenderer.Color = new Graphics.Color(1, 1, 1, 0.5f);

                hideButton.StateNormalNineSlice.Flags = Gui.NineSliceFlags.Center;
                hideButton.StateNormalNineSlice.CenterSprite.VertexColor = new Graphics.Color(0.25f, 0.25f, 0.25f, 0.5f);

                hideButton.StateHighlightedNineSlice.Flags = Gui.NineSliceFlags.Center;
                hideButton.StateHighlightedNineSlice.CenterSprite.VertexColor = new Graphics.Color(0.5f, 0.5f, 0.5f, 0.5f);

                hideButton.StatePressedNineSlice.Flags = Gui.NineSliceFlags.Center;
                hideButton.StatePressedNineSlice.CenterSprite.VertexColor = new Graphics.Color(0.5f, 0.5f, 0.5f, 0.75f);

                hideButton.StateDisabledNineSlice.Flags = Gui.NineSliceFlags.Center;
                hideButton.StateDisabledNineSlice.CenterSprite.VertexColor = new Graphics.Color(0.0f, 0.0f, 0.0f, 0.5f);

                hideButton.Clicked += OnHideClicked;
                headerBox.DockedChildren.Add(hideButton);
            }
            var pageBox = new TutorialPageBox(page);
            Children.Add(pageBox);

            // Ties the page box and this panel's outline to the header button's selection state,
            // so the content and frame appear only while the header is selected.
            headerButton.ComponentToggles[pageBox] = new Toggles.SelectionStateToggle(headerButton.SelectionController, true);
            headerButton.ComponentToggles[NineSlice] = new Toggles.SelectionStateToggle(headerButton.SelectionController, true);

            // Places the transform anchor at (0, 0) so the scale influencer below resizes the box
            // about that corner.
            pageBox.RenderSettings.TransformAnchor = new Geometry.Vector2D(0.0f, 0.0f);
            pageBox.Triggers.Add(new WidgetActiveTweenTrigger((widget, weightFunc) =>
            {
                // Fades from transparent white using 1 minus the tween weight: at weight 0 the
                // tint is full, at 0.5 half, at 1 none. A null weight stays null through the
                // lifted subtraction.
                widget.Animator.AddActiveInfluencer(new Gui.Animation.ColorInfluencer(Graphics.Color.TransparentWhite, () => { return 1 - weightFunc(); }, true));
                // The scale influence passes the weight through Mathx.EaseOut with 1.0 and 0.0,
                // and is null when the weight is null.
                widget.Animator.AddActiveInfluencer(new Gui.Animation.ScaleInfluencer(new Geometry.Vector2D(0.5f, 0.5f), () => { return weightFunc() != null ? (float?)Mathx.EaseOut(1.0f, 0.0f, weightFunc().Value) : null; }, true));
            })
            {
                // Tween-in takes 0.2 while OutTime is zero, so the box vanishes immediately when
                // deselected.
                InTime = 0.2f,
                OutTime = 0.0f,
            });

            if (enableHideButton)
            {
                var buttonBox = new Gui.SimpleBox();
                buttonBox.AutoSize.AutoHeightMode = AutoSizeMode.Fit;
                buttonBox.NineSlice.Flags = Gui.NineSliceFlags.None;
                buttonBox.Children.BorderPadding = new Gui.Borders(0, 10, 0, 0);
                pageBox.AddChild(buttonBox);

                var hideButton = new Gui.Button();
                hideButton.AnchorRect = Gui.AnchorPresets.TopRight;
                // With a TopRight anchor, an X of -100 and a width of 100 put the button's right
                // edge flush with the box's right edge.
                hideButton.X = -100;
                hideButton.Width = 100;
                hideButton.Height = 40;
                hideButton.Text = "Got It!";

                hideButton.Clicked += OnHideClicked;

                buttonBox.AddChild(hideButton);
            }
        }

        /// <summary>
        /// Shared by both hide buttons.
        /// </summary>
        private async void OnHideClicked(object sender, EventArgs e)
        {
            // When Settings.ShowHideTutorialMessage is set, the method awaits the dialog, and only
            // Option1 confirms. When it is clear, the page hides without asking.
            bool hide = Settings.ShowHideTutorialMessage ? (await TwoButtonDialog.Show("<green><b>TIP:</b></green> Hidden tutorials can still be accessed via the game menu.")) == TwoButtonDialog.DialogResponse.Option1 : true;
            if (hide)
            {
                _page.State = TutorialPageState.Hidden;
                // Cleared after the first confirmed hide, so later hides skip the tip dialog.
                Settings.ShowHideTutorialMessage = false;
            }
        }
    }

    /// <summary>
    /// Content area for one page: its width is pinned by equal min and max values of 430, and its
    /// height grows to fit the entries.
    /// </summary>
    internal class TutorialPageBox : Gui.LayoutBox
    {
        public TutorialPageBox(TutorialPageRules page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            AutoSize.AutoWidthMode = AutoSizeMode.Fit;
            AutoSize.MinWidth = 430;
            AutoSize.MaxWidth = 430;
            AutoSize.AutoHeightMode = AutoSizeMode.Fit;

            NineSlice.Flags = Gui.NineSliceFlags.Center;
            NineSlice.CenterSprite.VertexColor = new Graphics.Color(0, 0, 0, 0.75f);

            Children.BorderPadding = new Gui.Borders(10);
            Children.WidgetPadding = new Vector2D(0, 10);
            Children.LayoutAlgorithm = Gui.LayoutAlgorithms.StretchTopToBottom;

            // Each entry is handled by the first matching case: both text and image, text only, or
            // image only. An entry with neither adds nothing.
            foreach (var entry in page.Entries)
            {
                if (entry.Text != null && entry.Image != null)
                {
                    var entryBox = new Gui.LayoutBox();
                    entryBox.NineSlice.Flags = Gui.NineSliceFlags.None;
                    entryBox.AutoSize.AutoHeightMode = AutoSizeMode.Fit;
                    // A margin of 2 is added to the sprite size here and to the width below. For
                    // example, a 64x64 sprite gives a 66-wide docked image and a row at least 66
                    // high, leaving room for the outline around it.
                    entryBox.AutoSize.MinHeight = entry.Image.Size.Y + 2;
                    AddChild(entryBox);

                    var entryImage = new Gui.Image(entry.Image);
                    entryImage.DockMode = Gui.DockMode.Left;
                    entryImage.Width = entry.Image.Size.X + 2;
                    entryImage.NineSlice.ComponentActive = true;
                    entryImage.NineSlice.Flags = Gui.NineSliceFlags.TopOutline | Gui.NineSliceFlags.RightOutline | Gui.NineSliceFlags.BottomOutline | Gui.NineSliceFlags.LeftOutline;
                    entryImage.NineSlice.TopSprite.VertexColor = new Graphics.Color(0.4f, 0.4f, 0.4f, 0.6f);
                    // Gives every outline side the same borders as the top sprite, whose colour
                    // was just set.
                    entryImage.NineSlice.CopyBordersFrom(entryImage.NineSlice.TopSprite);
                    entryImage.Sprite.ScaleMode = Gui.SpriteScaleMode.Unscaled;
                    entryBox.DockedChildren.Add(entryImage);

                    var entryLabel = new Gui.Label();
                    entryLabel.Text = entry.Text;
                    entryLabel.AutoSize.AutoHeightMode = AutoSizeMode.Fit;
                    // Docked after the image with Fill, so the text takes the width left beside
                    // it.
                    entryLabel.DockMode = Gui.DockMode.Fill;
                    entryLabel.TextRenderer.XmlFormatting = true;
                    entryLabel.TextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    entryLabel.TextRenderer.VAlignment = Graphics.Text.VAlignment.Top;
                    entryLabel.TextRenderer.Padding = new Gui.Borders(10, 0, 0, 0);
                    entryBox.DockedChildren.Add(entryLabel);
                }
                else if (entry.Text != null)
                {
                    var entryLabel = new Gui.Label();
                    entryLabel.Text = entry.Text;
                    entryLabel.AutoSize.AutoHeightMode = AutoSizeMode.Fit;
                    entryLabel.TextRenderer.XmlFormatting = true;
                    entryLabel.TextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
                    entryLabel.TextRenderer.VAlignment = Graphics.Text.VAlignment.Top;
                    entryLabel.TextRenderer.Padding = new Gui.Borders(10, 0, 0, 0);
                    AddChild(entryLabel);
                }
                else if (entry.Image != null)
                {
                    var entryImage = new Gui.Image(entry.Image);
                    entryImage.Sprite.ScaleMode = Gui.SpriteScaleMode.Unscaled;
                    // The height is set from the sprite size because standalone images are
                    // unscaled and not docked.
                    entryImage.Height = entry.Image.Size.Y;
                    AddChild(entryImage);
                }
            }
        }
    }

    /// <summary>
    /// Root rules object listing every tutorial page.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    internal class TutorialRules
    {
        [Serial]
        public TutorialPageRules[] TutorialPages;
    }

    [ReflectiveSerializable(Explicit = true)]
    internal class TutorialPageRules : IAfterReflectiveDeserialize
    {
        [Serial]
        public string ID;

        [Serial]
        public string Title;

        /// <summary>
        /// Optional: a page without a condition becomes NotSeen on its first UpdateState call.
        /// </summary>
        [Serial(Optional = true)]
        public CompiledCode ShowCondition;

        [Serial]
        public TutorialPageEntryRules[] Entries;

        /// <summary>
        /// Created once after deserialization and reused on every UpdateState, so variables set on
        /// it persist between calls.
        /// </summary>
        private ScriptScope _showConditionScope;

        /// <summary>
        /// Reads and writes go through Settings keyed by this page; assigning here changes the
        /// stored state, not a local field.
        /// </summary>
        public TutorialPageState State
        {
            get { return Settings.GetTutorialPageState(this); }
            set { Settings.SetTutorialPageState(this, value); }
        }

        /// <summary>
        /// True only for NotSeen and Seen; NotShown and Hidden pages are not listed.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                TutorialPageState state = State;
                return state == TutorialPageState.NotSeen || state == TutorialPageState.Seen;
            }
        }

        /// <summary>
        /// Builds the script scope only when a condition was deserialized; a page without one never
        /// uses the scope.
        /// </summary>
        public void AfterReflectiveDeserialize()
        {
            if (ShowCondition != null)
                _showConditionScope = App.Scripts.CreateScope(ShowCondition);
        }

        /// <summary>
        /// Moves a page out of NotShown when it should first appear; this is meant to be called
        /// repeatedly with the current game.
        /// </summary>
        public void UpdateState(GameRoot game)
        {
            // Any page already past NotShown returns early, so the condition is not re-run once it
            // has passed, and Hidden pages stay hidden.
            if (State != TutorialPageState.NotShown)
                return;

            if (ShowCondition == null)
            {
                State = TutorialPageState.NotSeen;
                return;
            }

            // The "game" variable is rebound on every call so the condition sees the current
            // game's script access object.
            _showConditionScope.SetVariable("game", game.ScriptAccess);
            // A false result leaves the page NotShown, so it is checked again on the next call.
            if (ShowCondition.Execute(_showConditionScope))
            {
                State = TutorialPageState.NotSeen;
            }
        }
    }

    [ReflectiveSerializable(Explicit = true)]
    internal class TutorialPageEntryRules
    {
        [Serial(Optional = true)]
        public Graphics.ISprite Image;

        [Serial(Optional = true)]
        public string Text;
    }
}
