/*
 * Shows the multiplayer menu: a centered column holding a disabled Host button, a Join button and
 * a Cancel button over the rules' menu background. Joining asks JoinDialog for an address, opens a
 * fresh NetworkMessenger and connects with NetUtil.ConnectTo. The result goes to
 * NetUtil.OnConnectTo only when the connection is established. A shared tooltip label is added to
 * the root and reset before each input pass, so only a control that sets it during that pass shows
 * its tip.
 */
using System;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Network;
using ZennoVik.Game;
using ZennoVik.Networking;

namespace ZennoVik.Menus
{
    class MultiplayerMenu : GuiMaster
    {
        public MultiplayerMenu()
        {
            AutoClear = true;

            var stack = new Box {
                PositionMode = PositionMode.Percentile,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.None,
                InputTransparent = true
            };
            stack.SetAllStateSprites(ZennoVikApp.Rules.Menus.Background);
            Root = stack;
            
            // Width is fixed at 200; height starts at 0 and grows with AutoHeight to fit the
            // stacked buttons plus the 10-pixel border and control padding.
            var stackBox = new Box {
                PositionMode = PositionMode.Fixed,
                Size = new IntVector2D(200, 0),
                LayoutMode = LayoutMode.VerticalStack,
                LayoutStretchedMode = LayoutStretchedMode.Fill,
                AutoHeight = true,
                BorderPadding = new BorderPadding(10, 10, 10, 10),
                ControlPadding = new ControlPadding(10, 10),
                UseStencil = true
            };
            stack.Add(stackBox);
            
            // Copies the default label settings, then gives tips a 75%-opaque black background and
            // turns on XML formatting in tip text.
            var tipLabelSettings = new LabelSettings(LabelSettings.Default) {
                ControlSettings = {
                    StateNoneAppearance = { Center = new Sprite(null, new Color(0f, 0f, 0f, 0.75f), Vector2D.Zero, Rect.Zero) }
                },
                DefaultTextAppearance = { XmlFormatting = true }
            };
            var toolTipLabel = new ToolTipLabel(tipLabelSettings) {
                MaxSize = new IntVector2D(200, 10000),
                AutoWidth = true,
                AutoHeight = true,
                DrawFlags = DrawFlags.Cursor,
                GuiRenderer = PlainGuiRenderer.Instance,
                TextRenderer = { HAlignment = HAlignment.Left }
            };
            stack.Add(toolTipLabel);
            
            //clear old tip targets if one doesn't get set this update
            stack.BeforeInput += delegate {
                toolTipLabel.SetTipTarget(null);
            };
            
            // Stays disabled here; its DisabledToolTipText, shown through the shared tooltip
            // label, tells the player to host from the in-game menu instead.
            var hostButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "Host Game",
                Enabled = false,
                DisabledToolTipText = "To host a game, start a new game or load an existing game, " +
                    "open the Menu, and click \"Open For Multiplayer\".",
                ToolTip = toolTipLabel
            };
            stackBox.Add(hostButton);
            
            var joinButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "Join Game"
            };
            stackBox.Add(joinButton);
            joinButton.Clicked += async delegate {
                var address = await JoinDialog.Show();
                // A null address means the join dialog was dismissed, so no connection is
                // attempted.
                if (address == null)
                    return;
                var network = new NetworkMessenger();
                var result = await NetUtil.ConnectTo(network, address, NetUtil.AnyJoinToken);
                // Any other response leaves the menu as it is and shows no message.
                if (result.Response == ConnectionResponse.Established)
                    NetUtil.OnConnectTo(result, GameMode.Any);
            };

            var cancelButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "Cancel"
            };
            stackBox.Add(cancelButton);
            cancelButton.Clicked += delegate {
                App.Controller.PopState(this);
            };
        }
    }
}
