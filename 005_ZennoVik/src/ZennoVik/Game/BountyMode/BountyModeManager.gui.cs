/*
 * Builds the bounty mode's on-screen pieces and handles their events. Setup creates a top-right
 * sidebar of bounty rows, two hidden completion labels, a buy-ship button tied to a selection
 * state, and a Sell entry in the ship menu. The click handlers run dialogs and then change ships
 * and money. The completion animation reuses the hidden labels, so setup must run first.
 */
using System;
using System.Threading.Tasks;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Gui.Components;
using Halfling.Gui.Dialogs;
using Halfling.Timing;
using ZennoVik.Game.Gui;
using ZennoVik.Menus;

namespace ZennoVik.Game.BountyMode
{
	partial class BountyModeManager
	{
		private void CreateModeSpecificGui(GameGui guiRoot)
		{
			var bountySideBar = new LayoutBox
			{
				NineSlice =
				{
					Flags = NineSliceFlags.None
				},

				AnchorRect = AnchorPresets.TopRight,
				Location = new Vector2D(-10, 60),
				AutoSize =
				{
					AutoWidthMode = AutoSizeMode.External,
					AutoHeightMode = AutoSizeMode.External,
					Anchor = new Vector2D(1, 0),
					MinWidth = 150
				},
				Children =
				{
					LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom
				},
				RenderSettings =
				{
					PerformanceMode = Halfling.Graphics.RenderTrees.RenderPerformanceMode.UseHardwareCaching
				}
			};

			guiRoot.RootWidget.AddChild(bountySideBar);
			guiRoot.AddIndicatorBlocker(bountySideBar);

			Label label = new Label
			{
				Text = "BOUNTIES",
				TextRenderer =
				{
					FontSize = 24,
					FontStyle = System.Drawing.FontStyle.Bold,
					HAlignment = Halfling.Graphics.Text.HAlignment.Right,
					VAlignment = Halfling.Graphics.Text.VAlignment.Top
				},
				Height = 32,
				DockMode = DockMode.Top,
				AutoSize =
				{
					AutoWidthMode = AutoSizeMode.ContentSize,
				}
			};

			bountySideBar.DockedChildren.Add(label);

			bountySideBar.Children.BindToData(_bounties, CreateBountyWidget);

			// Created inactive; AnimateBountyCompletion turns it on and off and treats its active
			// state as the sign that an animation is running.
			_bountyCompletedLabel = new Label
			{
				AnchorRect = new Rect(0.5f, 0.15f, 0, 0),
				Text = "TARGET DEFEATED",
				TextRenderer = 
				{
					FontSize = 48,
					Color = Halfling.Graphics.Color.Green,
					FontStyle = System.Drawing.FontStyle.Bold,
					HAlignment = Halfling.Graphics.Text.HAlignment.Center,
					VAlignment = Halfling.Graphics.Text.VAlignment.Center,
					AutoWrap = false,
					Clip = false
				},
				WidgetActive = false
			};
			guiRoot.RootWidget.AddChild(_bountyCompletedLabel);

			// The +10000 text is a placeholder; the animation rewrites it with the actual reward
			// every frame.
			_bountyCompletedRewardLabel = new Label
			{
				AnchorRect = new Rect(0.5f, 0.2f, 0, 0),
				Text = string.Format("+{0}", 10000.ToMoneyString()),
				TextRenderer =
				{
					FontSize = 30,
					Color = Halfling.Graphics.Color.Cyan,
					FontStyle = System.Drawing.FontStyle.Bold,
					HAlignment = Halfling.Graphics.Text.HAlignment.Center,
					VAlignment = Halfling.Graphics.Text.VAlignment.Center,
					AutoWrap = false,
					Clip = false
				},
				WidgetActive = false
			};
			guiRoot.RootWidget.AddChild(_bountyCompletedRewardLabel);

			var buyShipButton = new ImageButton(Rules.Gui.BuyShipSprite)
			{
				Size = new Vector2D(50, 50),
				ToolTips =
				{
					Text = "Puchase another ship."
				}
			};

			buyShipButton.Clicked += OnBuyShipClicked;

			Game.Gui.AddIndicatorBlocker(buyShipButton);
			Game.Gui.GlobalButtons.AddChild(buyShipButton);

			// Selecting this item through the game's state selection manager is what enters
			// _buyShipState, through the mapping added to SelectionStates below.
			_buyShipItem = new ListItem
			{
				SelectionController =
				{
					SelectionManager = Game.Gui.StateSelectionManager
				}
			};

			_buyShipState = new BuyShipState(Game, Rules);
			Game.Gui.SelectionStates.Add(_buyShipItem, _buyShipState);

			var sellShipMenuItem = guiRoot.ShipGui.ShipMenu.AddItem("Sell", null);
			sellShipMenuItem.ToolTips.Text = "Sells this ship, giving you <green>₡ credits</green> in return.";
			sellShipMenuItem.Clicked += OnSellShipClicked;
		}

		private async void OnBuyShipClicked(object sender, EventArgs e)
		{
			// The dialog is given the player's money and yields a ship name, or null when nothing
			// is chosen.
			string shipName = await ShipDialog.Show(ShipDialogMode.Buy,
			                                        null, Game.PlayerState.Money);

			if (shipName != null)
			{
				var ship = global::ZennoVik.Ships.SavedShipLibrary.GetSavedShip(shipName)?.Prototype;

				if (ship != null)
				{
					// The prototype is handed to the buy state before the item is selected, so the
					// state already has a ship once it becomes active.
					_buyShipState.SetShipPrototype(ship, false);
					_buyShipItem.SelectionController.AttemptToSelect();
				}
			}
		}

		private async void OnSellShipClicked(object sender, EventArgs e)
		{
			var ship = Game.PlayerInput.SingleSelectedShip;

			if (ship == null)
				return;

			if (!ship.IsConstructionLegal)
			{
				OneButtonDialog.Show("Cannot sell a ship during combat.");
				return;
			}

			// The refund is the ship's full physical value; the negated refund is passed to the
			// cost formatter for the SELL button label.
			var refund = ship.TotalPhysicalValue;

			var response = await TwoButtonDialog.Show(
				string.Format("Are you sure you wish to sell the <u>{0}</u>?", ship.Metadata.ShipName),
				string.Format("SELL\n{0}", (-refund).ToXmlCostString()));

			// Option2 is the second button, SELL; any other response leaves the ship and money
			// unchanged.
			if (response == TwoButtonDialog.DialogResponse.Option2)
			{
				Game.Ships.Remove(ship, true);
				Game.PlayerState.Money += refund;
			}
		}

		private async void AnimateBountyCompletion(int rewardMoney, Action onGiveRewards)
		{
			// Skip if an animation is already running
			if (_bountyCompletedLabel.WidgetActive || _bountyCompletedRewardLabel.WidgetActive)
			{
				// Rewards are still granted when a second completion arrives mid-animation; only
				// the display is skipped.
				if (onGiveRewards != null)
					onGiveRewards();
				return;
			}

			App.Audio.Play(Rules.BountyCompletedSound, AudioGroups.Interface);

			// Animate "TARGET DEFEATED"
			_bountyCompletedLabel.WidgetActive = true;

			// The headline fades in from transparent and shrinks from double size over 0.5, and
			// rewards are given only after both tweens finish.
			await Task.WhenAll(
				_bountyCompletedLabel.Animator.TweenColorFrom(Color.TransparentWhite, 0.5f),
				_bountyCompletedLabel.Animator.TweenScaleFrom(new Vector2D(2, 2), 0.5f)
			);

			if (onGiveRewards != null)
				onGiveRewards();

			// Animate "+<reward>"
			_bountyCompletedRewardLabel.WidgetActive = true;

			// The reward label's fade and slide start here and run alongside the count-up loop
			// below; they are awaited after it.
			Task rewardColorTask = _bountyCompletedRewardLabel.Animator.TweenColorFrom(Color.TransparentWhite, 0.5f);
			Task rewardOffsetTask = _bountyCompletedRewardLabel.Animator.TweenOffsetFrom(new Vector2D(0, -25), 0.5f);

			Time startTime = App.Clock.Time;
			Time endTime = startTime + (Time)0.5f;

			while (App.Clock.Time < endTime)
			{
				// amt runs from 0 to 1 over the half second; for a 10000 reward at amt 0.25 the
				// label shows 2500 formatted as money.
				float amt = Mathx.InverseLerp(startTime, endTime, 
				                              App.Clock.Time);

				int displayMoney = (int)(rewardMoney * amt);
				_bountyCompletedRewardLabel.Text = string.Format("+{0}", displayMoney.ToMoneyString());

				await Game.UntilDraw();
			}

			// The loop exits before amt reaches 1, so the exact reward is written afterwards.
			_bountyCompletedRewardLabel.Text = string.Format("+{0}", rewardMoney.ToMoneyString());

			await Task.WhenAll(rewardColorTask, rewardOffsetTask);

			// The headline fades out over 1 and is hidden first, then the reward label does the
			// same.
			await Task.WhenAll(
				_bountyCompletedLabel.Animator.TweenColorTo(Color.TransparentWhite, 1));

			_bountyCompletedLabel.WidgetActive = false;

			await Task.WhenAll(
				_bountyCompletedRewardLabel.Animator.TweenColorTo(Color.TransparentWhite, 1));

			_bountyCompletedRewardLabel.WidgetActive = false;
		}
	}
}
