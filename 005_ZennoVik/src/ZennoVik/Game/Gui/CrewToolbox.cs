/*
 * Shows the crew count and bed capacity of the single selected ship in a fixed, bottom-left
 * window, with buttons to hire one or five crew, hire as many as the player can afford, and fire
 * one or five crew. While the window is active, OnUpdatingUIState runs on the widget's
 * BeforeFrameInput event. It rewrites the labels and their colours, the enabled state, tooltip,
 * shader and formatted text of every button from the ship's crew numbers and the player's money.
 * Each click handler works out its own count again from current money and capacity before it
 * changes the crew and adjusts PlayerState.Money. The Extensions helpers subscribe a handler to a
 * frame event only between the widget's Activated and Deactivated events.
 */
using System;
using Halfling.Gui;
using Halfling.Graphics;
using Halfling.Geometry;
using ZennoVik.Ships;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Triggers.TweenTriggers;
using Halfling.Gui.Animation;
using Halfling.Gui.Components.Animation;

namespace ZennoVik.Game.Gui
{
    /// <summary>
    /// Window toolbox whose widgets are built once in the constructor and then refreshed from the
    /// selected ship while active; it holds no crew or money state of its own.
    /// </summary>
    internal class CrewToolbox : WindowBox
    {
        /// <summary>
        /// Single source for rules, the player's selection and the player's money; every handler
        /// reads through it at call time.
        /// </summary>
        private readonly GameRoot _game;

        private readonly Label _curCrewLabel;
        private readonly Label _maxCrewLabel;
        private readonly ImageButton _addOneBtn;
        private readonly ImageButton _addMaxBtn;
        private readonly ImageButton _removeOneBtn;
        
        public CrewGuiRules Rules
        {
            // Looked up through the game rules on every access, so the icons passed to the buttons
            // come from whatever rules are loaded when the constructor runs.
            get { return this._game.Rules.GameGui.Crew; }
        }

        public CrewToolbox(GameRoot game, GameGui gameGui)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            if (gameGui == null)
                throw new ArgumentNullException("gameGui");

            this._game = game;

            this.TitleText = "Crew";
            this.AnchorRect = AnchorPresets.BottomLeft;
            this.X = 10;
            this.Height = 125;
            // Y is derived from Height, so Height must be assigned first: -124 - 125 gives -249.
            this.Y = -124 - this.Height;
            this.Width = 350;
            this.NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.6f);
            // The bitwise complement sets every nine-slice flag except WithCenter.
            this.NineSlice.Flags = ~NineSliceFlags.WithCenter;
            this.NineSlice.Borders = new Borders(1);
            this.TitleBox.Height = 24;
            this.TitleBox.NineSlice.CenterSprite.VertexColor = new Color(0.3f, 0.3f, 0.3f, 0.6f);
            // Resizing, dragging and raising are all switched off, which keeps the window at the
            // position set above.
            this.ResizeController.ComponentActive = false;
            this.DragController.ComponentActive = false;
            this.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
            this.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
            this.RaiseController.ComponentActive = false;

            // The trigger weights both influencers by 1 - weightFunc(): at weight 0 the window
            // gets the full transparent-white tint and the (0, 50) offset, and at weight 1 it gets
            // neither. Fading takes 0.1 seconds in each direction.
            this.Triggers.Add(new WidgetActiveTweenTrigger((widget, weightFunc) =>
            {
                widget.Animator.AddActiveInfluencer(new ColorInfluencer(Halfling.Graphics.Color.TransparentWhite,
                    () => 1 - weightFunc()));
                widget.Animator.AddActiveInfluencer(new OffsetInfluencer(new Vector2D(0, 50),
                    () => 1 - weightFunc()));
            })
            {
                InTime = 0.1f,
                OutTime = 0.1f
            });
            


            // Fills the window and hosts both the free-placed labels and the row of docked
            // buttons; BorderPadding and WidgetPadding space that row.
            var panel = new LayoutBox();
            panel.AnchorRect = AnchorPresets.Fill;
            panel.AutoSize.AutoHeightMode = AutoSizeMode.RequestedSize;
            panel.NineSlice.Flags = NineSliceFlags.Off;
            panel.DockedChildren.BorderPadding = new Borders(0, 10, 10, 10);
            panel.DockedChildren.WidgetPadding = new Vector2D(5, 10);
            this.AddChild(panel);

            
            var divider = new StaticWidget();
            // A zero-size anchor at 50% width and 60% height, offset by half the width (-50 of
            // 100) and half the height (-1 of 2), centres the divider on the line where the label
            // rows split 60/40.
            divider.AnchorRect = new Rect(0.5f, 0.6f, 0, 0);
            divider.X = -50;
            divider.Y = -1;
            divider.Width = 100;
            divider.Height = 2;
            panel.AddChild(divider);


            var crewLabel = new Label();
            crewLabel.Text = "CREW";
            // Percentile rects split the panel into a top 60% row and a bottom 40% row. These text
            // captions sit in the right half, and the number labels below fill the left 45%.
            crewLabel.PercentileRect = new Rect(50, 0, 50, 60);
            crewLabel.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            crewLabel.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            crewLabel.TextRenderer.FontSize = 16;
            crewLabel.TextRenderer.Color = new Color(0.6f, 0.6f, 0.6f, 0.8f);
            crewLabel.TextRenderer.Padding = new Borders(0, 0, 0, 3);
            panel.AddChild(crewLabel);
            
            var bedsLabel = new Label();
            bedsLabel.Text = "BEDS";
            bedsLabel.PercentileRect = new Rect(50, 60, 50, 40);
            bedsLabel.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            bedsLabel.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Top;
            bedsLabel.TextRenderer.FontSize = 16;
            bedsLabel.TextRenderer.Color = new Color(0.6f, 0.6f, 0.6f, 0.8f);
            bedsLabel.TextRenderer.Padding = new Borders(0, 2, 0, 0);
            panel.AddChild(bedsLabel);

            this._curCrewLabel = new Label();
            // Right-aligned and bottom-aligned so the large number sits just left of, and level
            // with, the "CREW" caption.
            this._curCrewLabel.PercentileRect = new Rect(0, 0, 45, 60);
            this._curCrewLabel.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Right;
            this._curCrewLabel.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            this._curCrewLabel.TextRenderer.FontSize = 32;
            this._curCrewLabel.ToolTips.Text = "The current number of crew on the ship.";
            panel.AddChild(this._curCrewLabel);
            
            this._maxCrewLabel = new Label();
            // Top-aligned to mirror the "BEDS" caption in the lower row. Its text is set only by
            // the refresh handler.
            this._maxCrewLabel.PercentileRect = new Rect(0, 60, 45, 40);
            this._maxCrewLabel.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Right;
            this._maxCrewLabel.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Top;
            this._maxCrewLabel.TextRenderer.FontSize = 24;
            this._maxCrewLabel.TextRenderer.Color = new Color(0.6f, 0.6f, 0.6f, 0.8f);
            this._maxCrewLabel.ToolTips.Text = "The maximum number of crew that the ship can carry.";
            panel.AddChild(this._maxCrewLabel);
            
            
            // The three buttons share one setup. XmlFormatting is on for every state renderer
            // because the refresh writes tagged text such as <b>, <gray> and <s14>, and AutoWrap
            // is off so only the explicit line breaks in that text split it.
            this._removeOneBtn = new ImageButton(Rules.RemoveCrewIcon);
            this._removeOneBtn.Width = 65;
            this._removeOneBtn.DockMode = DockMode.Right;
            this._removeOneBtn.Text = "-1";
            this._removeOneBtn.ToolTips.Text = "Fire 1 crew.\n\nHold SHIFT to fire 5.";
            // The disabled tooltip starts out equal to the normal one; the refresh later swaps in
            // a combat message whenever the ship's construction is not legal.
            this._removeOneBtn.ToolTips.InputDisabledText = this._removeOneBtn.ToolTips.Text;
            this._removeOneBtn.StateNormalTextRenderer.XmlFormatting = true;
            this._removeOneBtn.StateNormalTextRenderer.AutoWrap = false;
            this._removeOneBtn.StateHighlightedTextRenderer.XmlFormatting = true;
            this._removeOneBtn.StateHighlightedTextRenderer.AutoWrap = false;
            this._removeOneBtn.StatePressedTextRenderer.XmlFormatting = true;
            this._removeOneBtn.StatePressedTextRenderer.AutoWrap = false;
            this._removeOneBtn.StateDisabledTextRenderer.XmlFormatting = true;
            this._removeOneBtn.StateDisabledTextRenderer.AutoWrap = false;
            this._removeOneBtn.ImageRectController.InnerRectMode = InnerRectMode.Stretch;
            this._removeOneBtn.ImageRectController.InnerRectSize = new Vector2D(48, 48);
            this._removeOneBtn.Clicked += this.OnRemoveOneClicked;
            panel.DockedChildren.Add(this._removeOneBtn);


            this._addMaxBtn = new ImageButton(Rules.MaxCrewIcon);
            this._addMaxBtn.Width = 65;
            this._addMaxBtn.DockMode = DockMode.Right;
            this._addMaxBtn.Text = "+MAX";
            this._addMaxBtn.ToolTips.Text = "Hire as many crew as possible.";
            this._addMaxBtn.ToolTips.InputDisabledText = this._addMaxBtn.ToolTips.Text;
            this._addMaxBtn.StateNormalTextRenderer.XmlFormatting = true;
            this._addMaxBtn.StateNormalTextRenderer.AutoWrap = false;
            this._addMaxBtn.StateHighlightedTextRenderer.XmlFormatting = true;
            this._addMaxBtn.StateHighlightedTextRenderer.AutoWrap = false;
            this._addMaxBtn.StatePressedTextRenderer.XmlFormatting = true;
            this._addMaxBtn.StatePressedTextRenderer.AutoWrap = false;
            this._addMaxBtn.StateDisabledTextRenderer.XmlFormatting = true;
            this._addMaxBtn.StateDisabledTextRenderer.AutoWrap = false;
            this._addMaxBtn.ImageRectController.InnerRectMode = InnerRectMode.Stretch;
            this._addMaxBtn.ImageRectController.InnerRectSize = new Vector2D(48, 48);
            this._addMaxBtn.Clicked += this.OnAddMaxClicked;
            panel.DockedChildren.Add(this._addMaxBtn);


            this._addOneBtn = new ImageButton(Rules.AddCrewIcon);
            this._addOneBtn.Width = 65;
            this._addOneBtn.DockMode = DockMode.Right;
            this._addOneBtn.Text = "+1";
            this._addOneBtn.ToolTips.Text = "Hire 1 crew.\n\nHold SHIFT to hire 5.";
            this._addOneBtn.ToolTips.InputDisabledText = this._addOneBtn.ToolTips.Text;
            this._addOneBtn.StateNormalTextRenderer.XmlFormatting = true;
            this._addOneBtn.StateNormalTextRenderer.AutoWrap = false;
            this._addOneBtn.StateHighlightedTextRenderer.XmlFormatting = true;
            this._addOneBtn.StateHighlightedTextRenderer.AutoWrap = false;
            this._addOneBtn.StatePressedTextRenderer.XmlFormatting = true;
            this._addOneBtn.StatePressedTextRenderer.AutoWrap = false;
            this._addOneBtn.StateDisabledTextRenderer.XmlFormatting = true;
            this._addOneBtn.StateDisabledTextRenderer.AutoWrap = false;
            this._addOneBtn.ImageRectController.InnerRectMode = InnerRectMode.Stretch;
            this._addOneBtn.ImageRectController.InnerRectSize = new Vector2D(48, 48);
            this._addOneBtn.Clicked += this.OnAddOneClicked;
            panel.DockedChildren.Add(this._addOneBtn);

            // Ties the refresh to activation, so nothing is recomputed while the toolbox is
            // inactive.
            this.BeforeInputWhileActive(OnUpdatingUIState);
        }

        /// <summary>
        /// Recomputes every displayed value each time it runs. It depends only on the current
        /// selection, money and ship state, so running it repeatedly is harmless.
        /// </summary>
        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            var ship = this._game.PlayerInput.SingleSelectedShip;
            // With no single selected ship the toolbox hides itself and returns before any ship
            // field is read.
            if (ship == null)
            {
                this.WidgetActive = false;
                return;
            }

            this._curCrewLabel.Text = "" +  ship.Crew.Count;
            // Yellow means more crew than beds, red means a positive RemainingCrewCapacity (beds
            // still empty), and white covers every other case.
            if (ship.Crew.Count > ship.Crew.TotalCrewCapacity)
            {
                this._curCrewLabel.TextRenderer.Color = Color.Yellow;
            }
            else if (ship.Crew.RemainingCrewCapacity > 0)
            {
                this._curCrewLabel.TextRenderer.Color = Color.Red;
            }
            else
            {
                this._curCrewLabel.TextRenderer.Color = Color.White;
            }

            this._maxCrewLabel.Text = "" + ship.Crew.TotalCrewCapacity;

            int money = this._game.PlayerState.Money;
            bool shipLegal = ship.IsConstructionLegal;

            // Holds a batch size, 5 or 1, rather than a flag.
            int fiveAtATime = Inputs.FiveAtATime ? 5 : 1;

            // Add 1 crew.
            int add1AtATimeCount = Math.Max(1, Math.Min(fiveAtATime, ship.Crew.RemainingCrewCapacity));
            // The count before this line is floored at 1 so the label never reads "+0". With SHIFT
            // held and 3 beds left it gives min(5, 3) = 3; with no beds left it gives 1, shown in
            // gray.
            int add1AtATimeCost = ship.Rules.Crew.CostPerCrewman * add1AtATimeCount;
            // Enabled only when a bed is free, the shown batch is affordable and the ship's
            // construction is legal.
            this._addOneBtn.WidgetInputEnabled = (ship.Crew.RemainingCrewCapacity > 0 &&
                                                  add1AtATimeCost <= money) &&
                                                  shipLegal;
            this._addOneBtn.ToolTips.InputDisabledText = !shipLegal
                ? "Cannot hire or fire crew during combat!"
                : this._addOneBtn.ToolTips.Text;
            // A null shader draws the icon normally; otherwise the disabled shader greys it.
            this._addOneBtn.ImageSprite.Shader = this._addOneBtn.WidgetInputEnabled
                ? null : this._game.Rules.GameGui.DisabledIconShader;
            // With no free beds the cost is shown greyed as a plain money string; otherwise it
            // goes through the game-aware cost formatter.
            if (ship.Crew.RemainingCrewCapacity <= 0)
            {
                this._addOneBtn.Text = string.Format("<b>+{0}</b>\n \n \n<gray><s14>{1}</s14></gray>",
                    add1AtATimeCount, add1AtATimeCost.ToMoneyString());
            }
            else
            {
                this._addOneBtn.Text = string.Format("<b>+{0}</b>\n \n \n<s14>{1}</s14>",
                    add1AtATimeCount, add1AtATimeCost.ToXmlCostString(this._game));
            }

            // Add max crew.
            int maxAffordableCrew = Math.Max(this._game.PlayerState.Money/ship.Rules.Crew.CostPerCrewman, 0);
            // Integer division on the previous line floors the count, e.g. 250 money at 100 each
            // gives 2. If the player can afford every free bed, or none at all, the button shows
            // the remaining capacity; otherwise it shows the affordable count. With 5 beds left:
            // 600 money gives 6, so the button shows 5 and "+MAX"; 250 money gives "+2" for 200;
            // 50 money gives 0, so it shows 5 but stays disabled.
            int toAddMaxCount = maxAffordableCrew >= ship.Crew.RemainingCrewCapacity || maxAffordableCrew == 0
                ? Math.Max(0, ship.Crew.RemainingCrewCapacity)
                : maxAffordableCrew;
            int addMaxCost = ship.Rules.Crew.CostPerCrewman * toAddMaxCount;
            this._addMaxBtn.WidgetInputEnabled = (ship.Crew.RemainingCrewCapacity > 0 &&
                                                  maxAffordableCrew > 0) &&
                                                  shipLegal;
            this._addMaxBtn.ToolTips.InputDisabledText = !shipLegal
                ? "Cannot hire or fire crew during combat!"
                : this._addMaxBtn.ToolTips.Text;
            // Unlike the other two buttons, an enabled max button gets a pulsing shader instead of
            // none.
            this._addMaxBtn.ImageSprite.Shader = this._addMaxBtn.WidgetInputEnabled
                ? this._game.Rules.GameGui.PulsingIconShader : this._game.Rules.GameGui.DisabledIconShader;
            // Three labels: "FULL" when nothing can be added, "+MAX" when the whole remaining
            // capacity is covered, and the exact partial count otherwise.
            if (toAddMaxCount == 0)
            {
                this._addMaxBtn.Text = "<b>+MAX</b>\n \n \n<gray><s14>FULL</s14></gray>";
            }
            else if (toAddMaxCount == ship.Crew.RemainingCrewCapacity)
            {
                this._addMaxBtn.Text = string.Format(
                    "<b>+MAX</b>\n \n \n<s14>{0}</s14>", addMaxCost.ToXmlCostString(this._game));
            }
            else
            {
                this._addMaxBtn.Text = string.Format(
                    "<b>+{0}</b>\n \n \n<s14>{1}</s14>", toAddMaxCount, addMaxCost.ToXmlCostString(this._game));
            }

            // Remove 1 crew.
            int remove1AtATimeCount = Math.Max(1, Math.Min(fiveAtATime, ship.Crew.Count));
            // The remove count before this line is floored at 1 like the hire count, so an empty
            // ship still reads "-1". The refund is passed negated to the cost formatter, so it
            // displays as a negative cost.
            int remove1AtATimeRefund = ship.Rules.Crew.RefundPerCrewman * remove1AtATimeCount;
            this._removeOneBtn.WidgetInputEnabled = (ship.Crew.Count > 0) &&
                                                    shipLegal;
            this._removeOneBtn.ToolTips.InputDisabledText = !shipLegal
                ? "Cannot hire or fire crew during combat!"
                : this._removeOneBtn.ToolTips.Text;
            this._removeOneBtn.ImageSprite.Shader = this._removeOneBtn.WidgetInputEnabled
                ? null : this._game.Rules.GameGui.DisabledIconShader;
            // With no crew to fire, the refund is shown greyed as a plain "+" money amount.
            if (ship.Crew.Count > 0)
            {
                this._removeOneBtn.Text = string.Format("<b>-{0}</b>\n \n \n<s14>{1}</s14>",
                    remove1AtATimeCount, (-remove1AtATimeRefund).ToXmlCostString(this._game));
            }
            else
            {
                this._removeOneBtn.Text = string.Format("<b>-{0}</b>\n \n \n<gray><s14>+{1}</s14></gray>",
                    remove1AtATimeCount, remove1AtATimeRefund.ToMoneyString());
            }
        }

        /// <summary>
        /// Works out count and cost again at click time, so it uses the money and capacity current
        /// at the click, not the values last displayed.
        /// </summary>
        private void OnAddOneClicked(object sender, EventArgs e)
        {
            var ship = this._game.PlayerInput.SingleSelectedShip;
            if (ship == null)
                return;

            int count = Inputs.FiveAtATime ? 5 : 1;
            // The clamp can drop count to zero or below when no beds are free; the count > 0 guard
            // then skips the hire.
            count = Math.Min(count, ship.Crew.RemainingCrewCapacity);
            int cost = ship.Rules.Crew.CostPerCrewman*count;

            if (count > 0 && cost <= this._game.PlayerState.Money)
            {
                // The KilledCrew clamp that follows reads RemainingCrewCapacity after these
                // crewmen are created. For example, KilledCrew 7, 2 beds still free and destroyed
                // capacity 3 caps it at 5.
                ship.Crew.CreateCrewmenAtRandomParts(count);

                // Repair severely damaged hulls by subtracting the cost of deleting the original
                // dead bodies and creating new ones. Total impact on damage should be 0.
                ship.Crew.KilledCrew = Math.Min(ship.Crew.KilledCrew,
                    ship.Crew.RemainingCrewCapacity + ship.DestroyedParts.DestroyedCrewCapacity);

                // Money is deducted only after the crew are created and inside the same guard, so
                // a skipped hire costs nothing.
                this._game.PlayerState.Money -= cost;
            }
        }

        private void OnAddMaxClicked(object sender, EventArgs e)
        {
            var ship = this._game.PlayerInput.SingleSelectedShip;
            if (ship == null)
                return;

            // Integer division floors the affordable count. Negative money gives a count of zero
            // or less, which the guard below rejects.
            int maxAffordable = this._game.PlayerState.Money/ship.Rules.Crew.CostPerCrewman;
            int count = Math.Min(maxAffordable, ship.Crew.RemainingCrewCapacity);
            int cost = ship.Rules.Crew.CostPerCrewman*count;

            // Shares the hire path of OnAddOneClicked; only the way count is chosen differs.
            if (count > 0 && cost <= this._game.PlayerState.Money)
            {
                ship.Crew.CreateCrewmenAtRandomParts(count);

                // Repair severely damaged hulls by subtracting the cost of deleting the original
                // dead bodies and creating new ones. Total impact on damage should be 0.
                ship.Crew.KilledCrew = Math.Min(ship.Crew.KilledCrew,
                    ship.Crew.RemainingCrewCapacity + ship.DestroyedParts.DestroyedCrewCapacity);

                this._game.PlayerState.Money -= cost;
            }
        }

        /// <summary>
        /// Clamps the batch to the current crew size, so firing never tries to remove more crew
        /// than there are.
        /// </summary>
        private void OnRemoveOneClicked(object sender, EventArgs e)
        {
            var ship = this._game.PlayerInput.SingleSelectedShip;
            if (ship == null)
                return;

            int count = Inputs.FiveAtATime ? 5 : 1;
            count = Math.Min(count, ship.Crew.Count);

            if (count > 0)
            {
                // The refund is counted for the clamped number, so pressing -5 with 2 crew refunds
                // only 2 crewmen.
                int refund = ship.Rules.Crew.RefundPerCrewman*count;
                ship.Crew.RemoveRandomCrew(count);
                this._game.PlayerState.Money += refund;
            }
        }
    }

    /// <summary>
    /// Helpers that attach a handler to one frame event of a widget only while the widget is
    /// active.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Each call adds a new pair of Activated and Deactivated lambdas, so calling it twice with
        /// the same handler subscribes it twice per activation. Removing a handler that was never
        /// added leaves the event unchanged.
        /// </summary>
        public static void BeforeInputWhileActive(this Widget widget, EventHandler<EventArgs> handler)
        {
            widget.Activated += (a, b) =>
            {
                widget.BeforeFrameInput += handler;
            };
            widget.Deactivated += (a, b) =>
            {
                widget.BeforeFrameInput -= handler;
            };
        }

        /// <summary>
        /// Same lifecycle binding as BeforeInputWhileActive, but for the AfterFrameInput event.
        /// </summary>
        public static void AfterInputWhileActive(this Widget widget, EventHandler<EventArgs> handler)
        {
            widget.Activated += (a, b) =>
            {
                widget.AfterFrameInput += handler;
            };
            widget.Deactivated += (a, b) =>
            {
                widget.AfterFrameInput -= handler;
            };
        }

        /// <summary>
        /// Same lifecycle binding, for the BeforeFrameDraw event.
        /// </summary>
        public static void BeforeDrawWhileActive(this Widget widget, EventHandler<EventArgs> handler)
        {
            widget.Activated += (a, b) =>
            {
                widget.BeforeFrameDraw += handler;
            };
            widget.Deactivated += (a, b) =>
            {
                widget.BeforeFrameDraw -= handler;
            };
        }

        /// <summary>
        /// Same lifecycle binding, for the AfterFrameDraw event.
        /// </summary>
        public static void AfterDrawWhileActive(this Widget widget, EventHandler<EventArgs> handler)
        {
            widget.Activated += (a, b) =>
            {
                widget.AfterFrameDraw += handler;
            };
            widget.Deactivated += (a, b) =>
            {
                widget.AfterFrameDraw -= handler;
            };
        }
    }
}
