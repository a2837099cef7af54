/*
 * Supplies the bounty mode's per-ship rules: which ships are significant, when a ship may be built
 * on, its hover text, and a metrics snapshot. Construction legality is cached in a ShipModeData
 * kept in each ship's ModeData slot and created on first use. Sidebar rows are built here as
 * buttons that forward clicks to their bounty.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Timing;
using ZennoVik.Ships;

namespace ZennoVik.Game.BountyMode
{
	partial class BountyModeManager
	{
		/// <summary>
		/// Per-ship cache for IsConstructionLegalFor: the last result and when it was computed.
		/// </summary>
		private class ShipModeData
		{
			public bool ConstructionLegalCheckResult;
			public Time LastConstructionLegalCheckTime = Time.MinValue;
		}

		private static Widget CreateBountyWidget(Bounty bounty)
		{
			// Normal and disabled states draw no background; highlighted and pressed states fill
			// the center with translucent grey, lighter when pressed.
			Button b = new Button
			{
				Height = 28,
				AutoSize =
				{
					AutoWidthMode = AutoSizeMode.ContentSize
				},
				Text = bounty.ToXmlFormattedString(),
				StateNormalTextRenderer =
				{
					XmlFormatting = true,
					HAlignment = Halfling.Graphics.Text.HAlignment.Right,
				},
				StateHighlightedTextRenderer =
				{
					XmlFormatting = true,
					HAlignment = Halfling.Graphics.Text.HAlignment.Right,
				},
				StatePressedTextRenderer =
				{
					XmlFormatting = true,
					HAlignment = Halfling.Graphics.Text.HAlignment.Right,
				},
				StateDisabledTextRenderer =
				{
					XmlFormatting = true,
					HAlignment = Halfling.Graphics.Text.HAlignment.Right,
				},
				StateNormalNineSlice = 
				{
					Flags = NineSliceFlags.None,
				},
				StateHighlightedNineSlice = 
				{
					Flags = NineSliceFlags.UseCenter,
					CenterSprite =
					{
						VertexColor = new Halfling.Graphics.Color(0.6f, 0.6f, 0.6f, 0.4f)
					},
				},
				StatePressedNineSlice = 
				{
					Flags = NineSliceFlags.UseCenter,
					CenterSprite =
					{
						VertexColor = new Halfling.Graphics.Color(0.8f, 0.8f, 0.8f, 0.4f)
					},
				},
				StateDisabledNineSlice = 
				{
					Flags = NineSliceFlags.None
				}
			};

			b.Clicked += (sender, args) => bounty.OnClicked();

			return b;
		}
		
		private static ShipModeData GetModeDataFor(Ship ship)
		{
			// The cast assumes ModeData is either empty or a ShipModeData set here.
			var modeData = (ShipModeData)ship.ModeData;

			if (modeData == null)
			{
				modeData = new ShipModeData();
				ship.ModeData = modeData;
			}

			return modeData;
		}

		public override bool IsShipSignificant(Ship ship)
		{
			// Local player ships and bounties
			if (ship.IsLocalPlayerShip)
				return base.IsShipSignificant(ship);

			// Non-player ships are significant only while at least one active bounty reports them
			// as significant.
			return _bounties.Any(b => b.IsShipSignificant(ship));
		}

		public override bool IsConstructionLegalFor(Ship ship)
		{
			if (ship == null)
				throw new ArgumentNullException("ship");

			// A true result is recomputed on any later tick, while a false result is kept until
			// EnemyCombatNoBuildDuration has passed since the failing check, so a ship that met
			// enemies stays unable to build for that long even after they leave.
			var modeData = GetModeDataFor(ship);

			// Do a check about every 1/2 sec, but use cached result
			// in-between since this check is expensive.
			// Cached result stays legal longer since it's ever so
			// slightly cheating and bad otherwise.
			if ((modeData.ConstructionLegalCheckResult &&
			    Game.Clock.Time > modeData.LastConstructionLegalCheckTime) ||
			    (!modeData.ConstructionLegalCheckResult &&
			 Game.Clock.Time >= modeData.LastConstructionLegalCheckTime + Rules.EnemyCombatNoBuildDuration))
			{
				// The search circle is the ship's bounding radius widened by
				// EnemyCloseNoBuildRadius, centered on its world center.
				Circle c = 
					new Circle(ship.WorldCenter, ship.Parts.BoundingRadius + 
						Rules.EnemyCloseNoBuildRadius);

				// Not allowed to be too close to enemies
				var iShipLst = new System.Collections.Generic.List<Ship>();
				Game.Ships.FindIntersectingWith(c, iShipLst, true, s => s.IsEnemiesWith(ship));
				{
					// Legal only when no ship that is enemies with this one intersects the circle.
					modeData.ConstructionLegalCheckResult = iShipLst.Count == 0;
				}

				modeData.LastConstructionLegalCheckTime = Game.Clock.Time;
			}

			return modeData.ConstructionLegalCheckResult;
		}

		public override string GetShipMouseOverText(Ship ship, bool isForIndicator)
		{
			var bounty = _bounties.FirstOrDefault(b => b.IsShipSignificant(ship));

			if (bounty != null)
			{
				return base.GetShipMouseOverText(ship, isForIndicator) +
					string.Format("\n<nostyle><green>{0}</green></nostyle>", 
					              bounty.RewardMoney.ToMoneyString());
			}
			else
			{
				return base.GetShipMouseOverText(ship, isForIndicator);
			}
		}

		public override void AddMetricsProperties(
			System.Collections.Generic.Dictionary<string, object> properties)
		{
			base.AddMetricsProperties(properties);

			properties["num_bounties_completed"] = NumBountiesCompleted;
			properties["num_bounties_active"] = _bounties.Count;

			// Bounties
			for (int i = 0; i < _bounties.Count; ++i)
			{
				var bounty = _bounties[i];

				// Keys carry the bounty's list index, e.g. bounty_0_id and bounty_0_reward.
				properties[string.Format("bounty_{0}_id", i)] = bounty.Rules.ID;
				properties[string.Format("bounty_{0}_reward", i)] = bounty.RewardMoney;
			}

			// Ships
			var playerShips = new System.Collections.Generic.List<Ship>(Game.Ships
				.LocalPlayerShips.Where(s => s.IsSignificant));

			// Only significant local player ships are counted and described, under player_ship_0,
			// player_ship_1 and so on.
			properties["num_player_ships"] = playerShips.Count;

			int totalPlayerShipValue = 0;

			for (int i = 0; i < playerShips.Count; ++i)
			{
				Ship ship = playerShips[i];
				totalPlayerShipValue += ship.TotalPhysicalValue;

				Metrics.AddShipInfo(ship, properties, string.Format("player_ship_{0}", i));
			}

			properties["total_player_ship_value"] = totalPlayerShipValue;
			// Net worth is the summed physical value of those ships plus current money.
			properties["player_net_worth"] = totalPlayerShipValue + Game.PlayerState.Money;

			// Parts used count
			foreach (var partType in ShipRules.Player.Parts)
			{
				// Every player part type gets a key, with 0 when no counted ship uses it.
				int partsUsed = playerShips.Sum(ship => ship.Parts.Count(part => part.Rules == partType));

				properties[string.Format("total_{0}_count", partType.IDString)] = partsUsed;
			}
		}
	}
}
