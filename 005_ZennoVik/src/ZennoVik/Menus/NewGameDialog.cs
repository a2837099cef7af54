/*
 * Shows a menu for choosing how to start a new game: Standard Mode, Creative Mode, or Cancel.
 * Picking a mode removes this dialog, raises StartingNewGame, and then pushes a GameRoot built
 * with the matching mode manager. Cancel only removes the dialog. The buttons stack in a centred
 * column whose height follows its contents.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using ZennoVik.Game;
using System;
using System.Drawing;

namespace ZennoVik.Menus
{
    class NewGameDialog : DialogBase
    {
        #region Events

        public event EventHandler<EventArgs> StartingNewGame;

        #endregion // Events

        #region Constructors

        public NewGameDialog()
        {
            // Drop target, so this window doesn't collide with other windows
            var dropTarget = new ToolTipLabel();
            AddDropTarget(dropTarget);
            // The buttons' tooltip texts appear in this label.
            ToolTipDisplay = dropTarget;
            
            // Layout, for grouping buttons together
            var layout = new LayoutBox();
            layout.AnchorRect = AnchorPresets.Center;
            // With a centre anchor, offsets of -125 and 125 make the column 250 wide around the
            // screen's horizontal centre.
            layout.Left = -125;
            layout.Right = 125;
            layout.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
            // Growing or shrinking around its middle keeps the column vertically centred as its
            // height changes.
            layout.AutoSize.Anchor = new Vector2D(0.5f, 0.5f);
            layout.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            layout.Children.BorderPadding = new Borders(10);
            layout.Children.WidgetPadding = new Vector2D(10, 10);
            AddChild(layout);

            // Bounty mode button
            var bountyBtn = new Button();
            bountyBtn.Height = 75;
            bountyBtn.Text = "Standard Mode";
            // Bold is set for all four states so the label weight stays the same when hovered,
            // pressed or disabled.
            bountyBtn.StateNormalTextRenderer.FontStyle = FontStyle.Bold;
            bountyBtn.StateHighlightedTextRenderer.FontStyle = FontStyle.Bold;
            bountyBtn.StatePressedTextRenderer.FontStyle = FontStyle.Bold;
            bountyBtn.StateDisabledTextRenderer.FontStyle = FontStyle.Bold;
            bountyBtn.ToolTips.Text = "Destroy enemy ships to earn bounties and upgrade your own ship.";
            layout.AddChild(bountyBtn);
            bountyBtn.Clicked += OnBountyModeClicked;

            // Creative mode button
            var creativeBtn = new Button();
            creativeBtn.Height = 75;
            creativeBtn.Text = "Creative Mode";
            creativeBtn.StateNormalTextRenderer.FontStyle = FontStyle.Bold;
            creativeBtn.StateHighlightedTextRenderer.FontStyle = FontStyle.Bold;
            creativeBtn.StatePressedTextRenderer.FontStyle = FontStyle.Bold;
            creativeBtn.StateDisabledTextRenderer.FontStyle = FontStyle.Bold;
            creativeBtn.ToolTips.Text = "Build the ships of your dreams with an unlimited amount of money.";
            layout.AddChild(creativeBtn);
            creativeBtn.Clicked += OnCreativeModeClicked;
            
            // BACK button
            var backBtn = new Button();
            backBtn.Height = 50;
            backBtn.Text = "Cancel";
            layout.AddChild(backBtn);
            backBtn.Clicked += OnCancelClicked;
        }

        #endregion // Constructors
        
        #region Methods

        private void OnBountyModeClicked(object sender, EventArgs e)
        {
            // The dialog is popped before the event fires, so subscribers run after it is gone and
            // before the game state is pushed.
            App.Director.PopState(this);
            StartingNewGame?.Invoke(this, EventArgs.Empty);
            // The button labelled Standard Mode starts the bounty-mode manager.
            App.Director.PushState(new GameRoot(new Game.BountyMode.BountyModeManager()));
        }

        private void OnCreativeModeClicked(object sender, EventArgs e)
        {
            App.Director.PopState(this);
            StartingNewGame?.Invoke(this, EventArgs.Empty);
            // Same order as bounty mode, but with the creative-mode manager.
            App.Director.PushState(new GameRoot(new Game.CreativeMode.CreativeModeManager()));
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            // Cancelling raises no event and starts no game.
            App.Director.PopState(this);
        }

        #endregion // Methods
    }
}
