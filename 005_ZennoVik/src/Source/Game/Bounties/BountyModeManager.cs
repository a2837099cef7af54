/*
 * Runs the bounty game mode: it keeps a data-bound list of active bounties, polls each one every
 * update, and replaces completed ones. When a bounty completes, Update plays an on-screen
 * animation that pays the reward partway through, trims the oldest bounties to stay under the cap,
 * and requests new ones. New bounties come from the least-populated tier that fits the player's
 * current money plus ship value, picked at random by weight. The same list feeds the HUD widgets,
 * ship significance, mouse-over reward text, metrics and the save data. CreateModeSpecificGui
 * builds the labels that AnimateBountyCompletion later reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using Halfling.Audio;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Quick;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;
using ZennoVik.Ships.AI;
using ZennoVik.Ships.Generators;
using ZennoVik.Ships.Parts;
using Color = Halfling.Graphics.Color;
using MenuSeparator = Halfling.Gui.MenuSeparator;
using Timer = Halfling.Timing.Timer;

namespace ZennoVik.Game.Bounties
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "BountyMode")]
    internal class BountyModeManager : GameModeManager
    {
        /// <summary>
        /// Bounty to finish on the next Update, set by polling or by the debug menu's Complete
        /// Bounty item.
        /// </summary>
        private Bounty _completedBounty;
        /// <summary>
        /// Saved under the alias so the count survives save and load; Optional lets saves without
        /// it load with zero.
        /// </summary>
        [Serial(Alias = "NumBountiesCompleted", Optional = true)]
        private int _numBountiesCompleted;
        private Label _bountyCompletedLabel;
        private Label _bountyCompletedRewardLabel;

        public BountyModeRules Rules => ZennoVikApp.Rules.BountyMode;

        /// <summary>
        /// Observable list that the HUD binds to, so adding or removing a bounty here adds or
        /// removes its button.
        /// </summary>
        private readonly ListDataSource<Bounty> _bounties = new ListDataSource<Bounty>(true);

        public BountyModeManager()
        {
        }

        public BountyModeManager(GenericSerialReader reader) : base(reader)
        {
            // The load-side deserializer is handed this manager so that each restored bounty is
            // tied to it, mirroring the serializer used in WriteTo under the same "Bounties" key.
            var bounties = reader.GetReaderWithCustomDeserializers(new LoadGameBountyDeserializer(this)).Read<List<Bounty>>("Bounties");
            _bounties.AddRange(bounties);
        }

        public override void Update()
        {
            // If several bounties report completion in the same pass, only the last one is kept in
            // _completedBounty for this update.
            foreach (Bounty b in _bounties)
            {
                bool isBountyCompleted;
                b.Update(out isBountyCompleted);
                if (isBountyCompleted)
                    _completedBounty = b;
            }

            if (_completedBounty != null)
            {
                // The local copy is captured by the reward callback because that callback runs
                // after an await, and _completedBounty is cleared before then.
                Bounty completedBounty = _completedBounty;
                AnimateBountyCompletion(_completedBounty.RewardMoney, () => completedBounty.GiveRewards());
                _bounties.Remove(_completedBounty);
                // Removing the completed bounty first frees its slot. For example, with 4 left, 2
                // added per completion and a cap of 5: 4 + 2 - 5 = 1 oldest bounty is dropped, so
                // the list returns to 5.
                int extraNumBounties = _bounties.Count + Rules.AdditionalBountiesPerCompletion - Rules.MaxBounties;
                if (extraNumBounties > 0)
                    RemoveOldestBounties(extraNumBounties);
                // The added bounties appear only as each one's Initialize finishes, which may be
                // after this method returns.
                AddNewBounties(Rules.AdditionalBountiesPerCompletion);
                _numBountiesCompleted++;
                // Metrics receives the bounty before the field is cleared on the next line.
                Metrics.OnBountyCompleted(GameState, _completedBounty);
                _completedBounty = null;
            }
        }

        public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
        {
            base.WriteTo(writer, pt);
            writer.GetWriterWithCustomSerializers(new SaveGameBountySerializer()).Write("Bounties", _bounties);
        }

        public override bool IsShipSignificant(Ship ship)
        {
            // The player's own ships keep the base rule; any other ship counts only while some
            // bounty targets it.
            if (ship.IsLocalPlayerShip)
                return base.IsShipSignificant(ship);
            return _bounties.Any(b => b.IsShipSignificant(ship));
        }

        public override string GetShipMouseOverText(Ship ship, bool isForIndicator)
        {
            // The reward line is appended only for the first bounty that targets the ship.
            Bounty targetedBounty = _bounties.FirstOrDefault(b => b.IsShipSignificant(ship));
            if (targetedBounty != null)
                return base.GetShipMouseOverText(ship, isForIndicator) + $"\n<nostyle><green>{targetedBounty.RewardMoney.ToMoneyString()}</green></nostyle>";
            return base.GetShipMouseOverText(ship, isForIndicator);
        }

        public override void OnDebugMenus(QuickGui gui)
        {
            using (gui.MenuCategory("Bounties"))
            {
                if (gui.MenuItem("Add New Bounty"))
                    AddNewBounties(1);
                gui.MenuSeparator();
                using (gui.MenuSubCategory("Complete Bounty"))
                    foreach (Bounty b in _bounties)
                    {
                        if (gui.MenuItem(b.ToString()))
                        {
                            // The bounty is deleted here, and the next Update then pays and
                            // replaces it like a normal completion.
                            b.Delete();
                            _completedBounty = b;
                        }
                    }
                using (gui.MenuSubCategory("Remove Bounty"))
                    foreach (Bounty b in _bounties)
                        if (gui.MenuItem(b.ToString()))
                        {
                            RemoveBounty(b);
                            // Stop enumerating at once, because RemoveBounty has just changed the
                            // list being iterated.
                            break;
                        }
                gui.MenuSeparator();
                if (gui.MenuItem("Do Completed Bounty Animation"))
                    AnimateBountyCompletion(12345, null);
            }
        }

        public override void AddMetricsProperties(Dictionary<string, object> properties)
        {
            base.AddMetricsProperties(properties);
            properties["num_bounties_completed"] = _numBountiesCompleted;
            properties["num_bounties_active"] = _bounties.Count;
            // Keys are numbered by list position, so bounty_0 is the oldest active bounty.
            for (int i = 0; i < _bounties.Count; i++)
            {
                Bounty b = _bounties[i];
                properties[$"bounty_{i}_id"] = b.Rules.ID;
                properties[$"bounty_{i}_reward"] = b.RewardMoney;
            }
            // Only significant player ships count here, unlike GetPlayerValue, which sums every
            // local player ship.
            List<Ship> playerShips = new List<Ship>(GameRoot.LocalPlayerShips.Where(s => s.IsSignificant));
            properties["num_player_ships"] = playerShips.Count;
            int totalShipValue = 0;
            for (int i = 0; i < playerShips.Count; ++i)
            {
                Ship ship = playerShips[i];
                totalShipValue += ship.TotalPhysicalValue;
                Metrics.AddShipInfo(ship, properties, $"player_ship_{i}");
            }
            properties["total_player_ship_value"] = totalShipValue;
            properties["player_net_worth"] = totalShipValue + GameRoot.PlayerState.Money;
            foreach (var partType in ShipRules.Player.Parts)
            {
                // Counts, across all those ships, the parts of each player part type.
                int count = playerShips.Sum(ship => ship.Parts.Count(part => part.Rules == partType));
                properties[$"total_{partType.IDString}_count"] = count;
            }
        }

        protected override void InitializeNewGame()
        {
            Ship startingShip = Ship.CloneFromBlueprints(Rules.StartingShip, GameRoot.PlayerState.LocalPlayerIndex, false, false);
            // The starting ship is placed at the world origin before it is added to the game.
            startingShip.WorldCenter = Vector2D.Zero;
            GameRoot.AddShip(startingShip, true);
            startingShip.InitializeToMax();
            GameRoot.PlayerState.Money = Rules.StartingMoney;
            AddNewBounties(Rules.InitialBounties);
        }

        protected override void InitializeState()
        {
            // When ships can't be deselected, every significant player ship starts selected.
            if (!Settings.AllowShipDeselection)
            {
                foreach (Ship s in GameRoot.LocalPlayerShips.Where(s => s.IsSignificant))
                    GameState.SelectedShips.Add(s);
            }
        }

        /// <summary>
        /// Each bounty is awaited before the next tier is chosen, so the counts per tier in
        /// GetNextBountyTier include the bounties already added.
        /// </summary>
        private async void AddNewBounties(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                BountyRules bountyRules = PickNextBounty();
                Bounty bounty = new Bounty(bountyRules, this);
                await bounty.Initialize();
                _bounties.Add(bounty);
            }
        }

        private BountyRules PickNextBounty()
        {
            BountyTierRules tier = GetNextBountyTier();
            // Picks with probability proportional to RandomWeight; for example, weights 1 and 3
            // give 25% and 75%.
            RouletteWheel<BountyRules> wheel = new RouletteWheel<BountyRules>();
            foreach (BountyRules b in Rules.BountiesPerTier[tier])
                wheel.Add(b, b.RandomWeight);
            return wheel.PickRandom(App.Rand).Object;
        }

        /// <summary>
        /// Among tiers whose player-value range contains the current value and that have bounties
        /// defined, returns the one with the fewest active bounties. Ties go to the lower index
        /// because the comparison is strict; returns null if no tier qualifies.
        /// </summary>
        private BountyTierRules GetNextBountyTier()
        {
            int playerValue = GetPlayerValue();
            BountyTierRules shortestTierRules = null;
            int shortestTierCount = int.MaxValue;
            for (int tierIdx = 0; tierIdx < Rules.Tiers.Length; tierIdx++)
            {
                BountyTierRules tierRules = Rules.Tiers[tierIdx];
                if (playerValue >= tierRules.MinPlayerValue && playerValue <= tierRules.MaxPlayerValue &&
                    Rules.BountiesPerTier.ContainsKey(tierRules))
                {
                    // Bounty tiers are stored as indexes into Rules.Tiers, so the count matches on
                    // tierIdx. For example, a value of 5000 that fits tiers 0 and 1, holding 2 and
                    // 1 bounties, selects tier 1.
                    int tierCount = _bounties.Count(b => b.Rules.Tier == tierIdx);
                    if (tierCount < shortestTierCount)
                    {
                        shortestTierRules = tierRules;
                        shortestTierCount = tierCount;
                    }
                }
            }
            return shortestTierRules;
        }

        private int GetPlayerValue()
        {
            // Money plus the physical value of every local player ship, whether or not it is
            // significant.
            int playerValue = GameRoot.PlayerState.Money;
            foreach (Ship ship in GameRoot.LocalPlayerShips)
                playerValue += ship.TotalPhysicalValue;
            return playerValue;
        }

        private void RemoveOldestBounties(int count)
        {
            // Clamped so that asking for more than exist empties the list without indexing past
            // its end.
            count = Math.Min(count, _bounties.Count);
            for (int i = 0; i < count; ++i)
                RemoveBounty(_bounties[0]);
        }

        private void RemoveBounty(Bounty bounty)
        {
            bounty.Delete();
            _bounties.Remove(bounty);
        }

        protected override void CreateModeSpecificGui(GameGui guiRoot)
        {
            LayoutBox bountiesBox = new LayoutBox
            {
                NineSlice = {Flags = NineSliceFlags.None},
                AnchorRect = AnchorPresets.TopRight,
                Location = new Vector2D(-10, 60),
                AutoSize =
                {
                    AutoWidthMode = AutoSizeMode.GrowAndStay,
                    AutoHeightMode = AutoSizeMode.GrowAndStay,
                    Anchor = new Vector2D(1, 0),
                    MinWidth = 150,
                },
                Children =
                {
                    LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom
                }
            };
            guiRoot.RootWidget.AddChild(bountiesBox);
            // Registered as an indicator blocker using the bounty panel.
            guiRoot.AddIndicatorBlocker(bountiesBox);

            Label titleLabel = new Label
            {
                Text = "BOUNTIES",
                TextRenderer =
                {
                    FontSize = 24,
                    FontStyle = FontStyle.Bold,
                    HAlignment = HAlignment.Right,
                    VAlignment = VAlignment.Top,
                },
                Height = 32,
                DockMode = DockMode.Top,
                AutoSize =
                {
                    AutoWidthMode = AutoSizeMode.GrowOnly
                }
            };
            bountiesBox.DockedChildren.Add(titleLabel);

            // One button per bounty, created by CreateBountyWidget and kept in sync with
            // _bounties.
            bountiesBox.Children.BindToData(_bounties, CreateBountyWidget);

            // Hidden until AnimateBountyCompletion activates it; the animation uses WidgetActive
            // to tell whether it is already playing.
            _bountyCompletedLabel = new Label
            {
                AnchorRect = new Rect(0.5f, 0.15f, 0, 0),
                Text = "TARGET DEFEATED",
                TextRenderer =
                {
                    FontSize = 48,
                    Color = Color.Green,
                    FontStyle = FontStyle.Bold,
                    HAlignment = HAlignment.Center,
                    VAlignment = VAlignment.Middle,
                    AutoWrap = false,
                    Clip = false,
                },
                WidgetActive = false,
            };
            guiRoot.RootWidget.AddChild(_bountyCompletedLabel);

            // The text set here is replaced during the count-up animation.
            _bountyCompletedRewardLabel = new Label
            {
                AnchorRect = new Rect(0.5f, 0.2f, 0, 0),
                Text = "+" + (10000).ToMoneyString(),
                TextRenderer =
                {
                    FontSize = 30,
                    Color = Color.Cyan,
                    FontStyle = FontStyle.Bold,
                    HAlignment = HAlignment.Center,
                    VAlignment = VAlignment.Middle,
                    AutoWrap = false,
                    Clip = false,
                },
                WidgetActive = false,
            };
            guiRoot.RootWidget.AddChild(_bountyCompletedRewardLabel);
        }

        private async void AnimateBountyCompletion(int rewardMoney, Action onGiveRewards)
        {
            // If an animation is still showing, the reward is paid at once with no second
            // animation.
            if (_bountyCompletedLabel.WidgetActive ||
                _bountyCompletedRewardLabel.WidgetActive)
            {
                onGiveRewards?.Invoke();
                return;
            }

            App.Audio.Play(Rules.BountyCompletedSound, AudioGroups.Interface, false);

            // Animate label shrinking into place while fading in
            _bountyCompletedLabel.WidgetActive = true;
            // The title fades in from transparent while shrinking from double size, over half a
            // second.
            await Task.WhenAll(
                _bountyCompletedLabel.Animator.TweenColorFrom(Color.TransparentWhite, .5f),
                _bountyCompletedLabel.Animator.TweenScaleFrom(new Vector2D(2, 2), .5f));

            // Give player the money
            onGiveRewards?.Invoke();

            // Animate label counting up while sliding into place
            _bountyCompletedRewardLabel.WidgetActive = true;
            Task t1 = _bountyCompletedRewardLabel.Animator.TweenColorFrom(Color.TransparentWhite, .5f);
            Task t2 = _bountyCompletedRewardLabel.Animator.TweenOffsetFrom(new Vector2D(0, -25), .5f);
            Time startTime = App.Clock.Time;
            Time endTime = startTime + 0.5f;
            while (App.Clock.Time < endTime)
            {
                // The fraction of the 0.5 s elapsed; for example, 0.25 s into a 1000 reward shows
                // +500.
                float t = Mathx.InverseLerp((float) startTime, (float) endTime, (float) App.Clock.Time);
                int value = (int) (rewardMoney * t);
                _bountyCompletedRewardLabel.Text = "+" + value.ToMoneyString();
                // Waits one draw per step, so the text updates once per frame.
                await GameState.UntilDraw();
            }
            // Sets the exact amount, since the loop can stop before the fraction reaches 1.
            _bountyCompletedRewardLabel.Text = "+" + rewardMoney.ToMoneyString();

            // Fade out
            await Task.WhenAll(t1, t2);
            // The title fades out first, then the reward line fades out, each over one second, and
            // each is deactivated after its fade.
            await Task.WhenAll(_bountyCompletedLabel.Animator.TweenColorTo(Color.TransparentWhite, 1f));
            _bountyCompletedLabel.WidgetActive = false;
            await Task.WhenAll(_bountyCompletedRewardLabel.Animator.TweenColorTo(Color.TransparentWhite, 1f));
            _bountyCompletedRewardLabel.WidgetActive = false;
        }

        private static Widget CreateBountyWidget(Bounty bounty)
        {
            // Text is XML-formatted and right-aligned in every button state. Only the highlighted
            // and pressed states draw a tinted centre.
            Button button = new Button
            {
                Height = 28,
                AutoSize = {AutoWidthMode = AutoSizeMode.GrowOnly},
                Text = bounty.ToXmlFormattedString(),
                StateNormalTextRenderer = {XmlFormatting = true, HAlignment = HAlignment.Right},
                StateHighlightedTextRenderer = {XmlFormatting = true, HAlignment = HAlignment.Right},
                StatePressedTextRenderer = {XmlFormatting = true, HAlignment = HAlignment.Right},
                StateDisabledTextRenderer = { XmlFormatting = true, HAlignment = HAlignment.Right },
                StateNormalNineSlice = {Flags = NineSliceFlags.None},
                StateHighlightedNineSlice =
                {
                    Flags = NineSliceFlags.CenterOnly,
                    CenterSprite =
                    {
                        VertexColor = new Color(.6f, .6f, .6f, .4f)
                    }
                },
                StatePressedNineSlice =
                {
                    Flags = NineSliceFlags.CenterOnly,
                    CenterSprite =
                    {
                        VertexColor = new Color(.8f, .8f, .8f, .4f)
                    }
                },
                StateDisabledNineSlice =
                {
                    Flags = NineSliceFlags.None
                }
            };
            // Clicks are forwarded to the bounty.
            button.Clicked += (sender, args) => bounty.OnClicked();
            return button;
        }
    }
}
