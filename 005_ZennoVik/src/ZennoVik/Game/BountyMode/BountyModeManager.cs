/*
 * Holds the bounty mode's state: the live bounty list the sidebar binds to, the completion labels
 * and buy-ship selection pieces built during GUI setup, and a saved count of completed bounties.
 */
using Halfling;
using Halfling.Audio;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Selection;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Game.Gui;
using ZennoVik.Menus;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game.BountyMode
{
	[ReflectiveSerializable(Explicit = true), SerialDerivedType(TypeName = "BountyMode")]
	partial class BountyModeManager : GameModeManager
	{
		private readonly ListDataSource<Bounty> _bounties =
			new ListDataSource<Bounty>(trackIndices: true);

		private Bounty _completedBounty;

		private Label _bountyCompletedLabel;
		private Label _bountyCompletedRewardLabel;

		private ListItem _buyShipItem;
		private BuyShipState _buyShipState;

		public BountyModeRules Rules
		{
			// Rules are read from the app-wide rules on every access, not stored.
			get { return ZennoVikApp.Rules.BountyMode; }
		}

		[Serial(Optional = true)]
		public int NumBountiesCompleted { get; private set; }
	}
}
