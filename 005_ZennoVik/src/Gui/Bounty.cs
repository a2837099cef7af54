/*
 * Tracks one bounty: it spawns a target ship from bounty rules at a random point near the local
 * player, follows every piece that ship splits into, and counts the bounty as done once no tracked
 * piece passes a scripted significance test. Initialize builds the ship on a worker task and then
 * adds it to the game root after the await, while the deserializing constructor restores the
 * stored reward base value and target list instead. Update is meant to be called repeatedly: it
 * drops ships that no longer exist and, on completion, starts self-destruct on what remains;
 * GiveRewards pays out. One script scope is shared by all significance checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using Microsoft.Scripting.Hosting;
using ZennoVik.Game.Cameras;
using ZennoVik.Ships;
using ZennoVik.Ships.AI;

namespace ZennoVik.Game.Bounties
{
    [ReflectiveSerializable(Explicit=true)]
    class Bounty
    {
        public Bounty(BountyRules rules, BountyModeManager bountyModeManager)
        {
            if (rules == null)
                throw new ArgumentNullException("rules");
            if (bountyModeManager == null)
                throw new ArgumentNullException("bountyModeManager");

            Rules = rules;
            BountyModeManager = bountyModeManager;

            // One scope per bounty, reused by every condition check; the "ship" variable in it is
            // overwritten before each run.
            _significantShipConditionScope = App.Scripts.CreateScope(rules.SignificantShipCondition);
        }

        public Bounty(BountyRules rules, BountyModeManager bountyModeManager, GenericSerialReader reader)
            : this(rules, bountyModeManager)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Fills serial fields such as _baseShipValue; the target set is read separately below
            // and re-added through AddTargetShip so split handlers are hooked up again.
            reader.ReflectiveRead(this);

            var targetShips = reader.Read<Ships.Ship[]>("TargetShips");
            foreach (var targetShip in targetShips)
            {
                AddTargetShip(targetShip);
            }
        }

        public void WriteTo(GenericSerialWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.ReflectiveWrite(this);

            // Written as a list under "TargetShips"; the reading constructor reads the same key
            // back as an array.
            writer.Write("TargetShips", new List<Ships.Ship>(_targetShips));
        }

        public BountyRules Rules { get; }
        public BountyModeManager BountyModeManager { get; }
        public GameState GameState => BountyModeManager.GameState;
        public GameRoot GameRoot => BountyModeManager.GameRoot;

        /// <summary>
        /// The spawn point is chosen before Task.Run, the ship is built on a worker task, and it is
        /// added to the game root only after the await. A designed ship takes precedence over a
        /// random one; with neither, the exception surfaces through the returned task.
        /// </summary>
        public async Task Initialize()
        {
            Ships.Ship target = null;
            Vector2D spawnLoc = GetSpawnLocation();

            await Task.Run(() =>
            {
                if (Rules.DesignedShip != null)
                {
                    target = Ships.Ship.CloneFromBlueprints(Rules.DesignedShip, Rules.ShipPlayerIndex);
                    target.Metadata.ShipName = Rules.ShipName;
                }
                else if (Rules.RandomShip != null)
                {
                    target = new Ships.Ship(ShipRules.Player, Rules.ShipName, Rules.ShipPlayerIndex);
                    Rules.RandomShip.GenerateShipInstantly(target, App.Rand);
                }
                else
                {
                    throw new InvalidOperationException("Bounty specified neither a designed ship nor a random ship.");
                }

                target.Renderer.RefreshGeometry();

                target.WorldCenter = spawnLoc;
                target.Rotation = App.Rand.Direction();

                if (!String.IsNullOrEmpty(Rules.ShipAI))
                {
                    ShipAIRules shipAIRules = ZennoVikApp.Rules.ShipAIs[Rules.ShipAI];
                    target.AI = shipAIRules.CreateAI();
                }

                // Captured once at spawn, so later damage or splitting does not change
                // RewardMoney.
                _baseShipValue = target.TotalPhysicalValue;
            });

            GameRoot.AddShip(target);
            AddTargetShip(target);
        }

        /// <summary>
        /// The fractional part truncates: with RewardMoney 1000, fraction 0.5 and base value 3001,
        /// the result is 1000 + (int)1500.5 = 2500.
        /// </summary>
        public int RewardMoney => Rules.RewardMoney + (int) (_baseShipValue * Rules.RewardMoneyAsFractionOfShipValue);

        public void Delete()
        {
            foreach (Ships.Ship targetShip in _targetShips)
            {
                // Only ships still belonging to this game root are removed.
                if (targetShip != null && targetShip.GameRoot == GameRoot)
                {
                    GameRoot.RemoveShip(targetShip);
                }
            }
        }

        public void Update(out bool completed)
        {
            // Pruning first means the completion check and the self-destruct loop see only
            // existing ships.
            _targetShips.RemoveWhere(s => !s.Exists);

            completed = IsBountyCompleted();
            if (completed)
            {
                // Leftover pieces that are no longer significant are destroyed, on every call that
                // finds the bounty completed.
                foreach (Ships.Ship targetShip in _targetShips)
                {
                    targetShip.SelfDestruct(Rules.TargetSelfDestructDuration);
                }
            }
        }

        public void GiveRewards()
        {
            GameRoot.PlayerState.Money += RewardMoney;
        }

        public override string ToString()
        {
            return String.Format("{0}  {1}", Rules.ShipName, RewardMoney.ToMoneyString());
        }

        public string ToXmlFormattedString()
        {
            return String.Format("<i>{0}</i>  <green>{1}</green>", Rules.ShipName, RewardMoney.ToMoneyString());
        }

        public void OnClicked()
        {
            // First with a predicate throws InvalidOperationException when no tracked ship is
            // significant, so this needs at least one.
            GameState.Camera.ViewController.FocusOn(_targetShips.First(IsSignificantShipConditionMet));
        }

        public bool IsShipSignificant(Ships.Ship ship)
        {
            return _targetShips.Contains(ship) && IsSignificantShipConditionMet(ship);
        }

        /// <summary>
        /// Completed when no tracked ship meets the condition, which includes an empty set.
        /// </summary>
        private bool IsBountyCompleted()
        {
            foreach (Ships.Ship targetShip in _targetShips)
            {
                if (IsSignificantShipConditionMet(targetShip))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsSignificantShipConditionMet(Ships.Ship ship)
        {
            // Exposes the ship to the script through its ScriptAccess object, replacing the
            // previous check's value in the shared scope.
            _significantShipConditionScope.SetVariable("ship", ship.ScriptAccess);
            return Rules.SignificantShipCondition.Execute(_significantShipConditionScope);
        }

        private void AddTargetShip(Ships.Ship ship)
        {
            _targetShips.Add(ship);
            // Each new piece is added the same way, so pieces of pieces are tracked as well.
            ship.StructureContiguity.ShipSplit += (oldShip, newShip) =>
            {
                AddTargetShip(newShip);
            };
        }

        private Vector2D GetSpawnLocation()
        {
            // Falls back to the world origin when there is no local player ship.
            Vector2D playerLoc = GameRoot.LocalPlayerShips.FirstOrDefault()?.WorldCenter ?? Vector2D.Zero;
            // With a minimum of 500 and a maximum of 1000, the target lands 500 to 1000 units from
            // the player in a random direction.
            float dist = App.Rand.Single(Rules.MinDistanceFromPlayer, Rules.MaxDistanceFromPlayer);

            return playerLoc + Vector2D.FromAngle((float)App.Rand.Direction()) * dist;
        }

        [Serial(Alias="BaseShipValue")]
        private int _baseShipValue;

        private readonly ScriptScope _significantShipConditionScope;

        /// <summary>
        /// Holds the original ship and every split-off piece until Update prunes those that no
        /// longer exist.
        /// </summary>
        private readonly HashSet<Ships.Ship> _targetShips = new HashSet<Ships.Ship>();
    }
}
