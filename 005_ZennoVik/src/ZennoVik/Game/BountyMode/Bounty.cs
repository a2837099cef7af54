/*
 * Spawns and tracks one bounty target ship and works out when the bounty is done and what it pays.
 * Initialize, or the deserializing constructor, fills the shared set of target ships.
 * AddTargetShip also pulls every later split fragment into that set. Each Update drops ships that
 * no longer exist and runs the rules' script condition on each remaining ship. Once no ship meets
 * the condition, the bounty counts as complete and the leftover pieces are told to self-destruct.
 * GiveRewards pays RewardMoney to the player, and WriteTo with the reader constructor saves and
 * restores the state.
 */
using Halfling;
using Halfling.Scene.Dim2;
using ZennoVik.Ships;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZennoVik.Ships.AI;
using Halfling.Geometry;
using Halfling.Serialization;
using Microsoft.Scripting.Hosting;
using Halfling.Serialization.Generic;

namespace ZennoVik.Game.BountyMode
{
    [ReflectiveSerializable(Explicit = true)]
    class Bounty
    {
        public BountyRules Rules
        {
            get;
            private set;
        }

        public BountyModeManager BountyModeManager
        {
            get;
            private set;
        }

        public GameRoot Game
        {
            get { return BountyModeManager.Game; }
        }
        
        /// <summary>
        /// A flat reward plus a truncated share of the spawned ship's value. For example, a flat
        /// 100, a fraction of 0.5 and a base value of 301 give 100 + (int)150.5 = 250.
        /// </summary>
        public int RewardMoney
        {
            get { return Rules.RewardMoney + (int)(_baseShipValue * Rules.RewardMoneyAsFractionOfShipValue); }
        }

        /// <summary>
        /// Set in Initialize from the spawned ship's TotalPhysicalValue and restored by
        /// ReflectiveRead, so RewardMoney stays the same after a load.
        /// </summary>
        [Serial(Alias = "BaseShipValue")]
        private int _baseShipValue;

        /// <summary>
        /// Holds the original ship and every fragment split off from it, because AddTargetShip
        /// follows ShipSplit events.
        /// </summary>
        private readonly HashSet<Ship> _targetShips = new HashSet<Ship>();
        /// <summary>
        /// One scope built from the condition script and shared by every evaluation; each check
        /// overwrites its ship variable before the script runs.
        /// </summary>
        private readonly ScriptScope _significantShipConditionScope;

        public Bounty(BountyRules rules, BountyModeManager bountyModeManager)
        {
            if (rules == null)
                throw new ArgumentNullException("rules");

            if (bountyModeManager == null)
                throw new ArgumentNullException("bountyModeManager");

            Rules = rules;
            BountyModeManager = bountyModeManager;
            // Created here so both constructors have the scope before any condition is checked.
            _significantShipConditionScope = App.Scripts.CreateScope(rules.SignificantShipCondition);
        }

        /// <summary>
        /// Chains to the main constructor first, so Rules and the script scope exist before fields
        /// and ships are read.
        /// </summary>
        public Bounty(BountyRules rules, BountyModeManager bountyModeManager, GenericSerialReader reader)
            : this(rules, bountyModeManager)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            reader.ReflectiveRead(this);
            var targetShips = reader.Read<Ship[]>("TargetShips");
            // Goes through AddTargetShip rather than adding to the set directly, so loaded ships
            // get their split handlers again.
            foreach (Ship targetShip in targetShips)
            {
                AddTargetShip(targetShip);
            }
        }

        public void WriteTo(GenericSerialWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.ReflectiveWrite(this);
            // Written under the same key that the reader constructor reads; the other serial
            // fields go through ReflectiveWrite.
            writer.Write("TargetShips", _targetShips.ToList());
        }
        
        public async Task Initialize()
        {
            Ship target = null;
            // Computed before the background task because it reads the game's ship list.
            Vector2D spawnLoc = GetSpawnLocation();
            await Task.Run(() =>
                {
                    // A designed ship takes precedence over a random one; if neither is set, the
                    // exception is raised inside the task and comes out of the awaited Initialize.
                    if (Rules.DesignedShip != null)
                    {
                        target = Ship.CloneFromBlueprints(Rules.DesignedShip, Rules.ShipPlayerIndex, false, true);
                        target.Metadata.ShipName = Rules.ShipName;
                    }
                    else if (Rules.RandomShip != null)
                    {
                        target = new Ship(ShipRules.Player, Rules.ShipName, Rules.ShipPlayerIndex);
                        Rules.RandomShip.GenerateShipInstantly(target, App.Rand, true);
                    }
                    else
                    {
                        throw new InvalidOperationException("Bounty specified neither a designed ship nor a random ship.");
                    }

                    target.Renderer.RefreshGeometry();
                    target.WorldCenter = spawnLoc;
                    target.Rotation = App.Rand.Direction();
                    if (!string.IsNullOrEmpty(Rules.ShipAI))
                    {
                        ShipAIRules airules = ZennoVikApp.Rules.ShipAIs[Rules.ShipAI];
                        target.AI = airules.CreateAI();
                    }
                    // The value is recorded after the ship is fully built, and RewardMoney is
                    // derived from it.
                    _baseShipValue = target.TotalPhysicalValue;
                });
            // The ship joins the game and the target set only after the background build has
            // finished.
            Game.Ships.Add(target);
            AddTargetShip(target);
        }

        public void Delete()
        {
            foreach (Ship target in _targetShips)
            {
                // Skips ships that are no longer part of this game.
                if (target != null && target.Game == Game)
                    Game.Ships.Remove(target, true);
            }
        }
                
        public void Update(out bool completed)
        {
            // Pruning first means completion and self-destruct only look at ships that still
            // exist; an empty set counts as completed.
            _targetShips.RemoveWhere(s => !s.Exists);
            completed = IsBountyCompleted();
            if (completed)
            {
                // On completion, any fragments that remain, all of them failing the condition, are
                // set to self-destruct.
                foreach (Ship target in _targetShips)
                {
                    target.SelfDestruct(Rules.TargetSelfDestructDuration);
                }
            }
        }

        public void GiveRewards()
        {
            // Every call adds the full reward again.
            Game.PlayerState.Money += RewardMoney;
        }

        public override string ToString()
        {
            return string.Format("{0}  {1}", Rules.ShipName, RewardMoney.ToMoneyString());
        }

        public string ToXmlFormattedString()
        {
            return string.Format("<i>{0}</i>  <green>{1}</green>", Rules.ShipName, RewardMoney.ToMoneyString());
        }

        public void OnClicked()
        {
            // Focuses the first target that meets the condition; First throws if no target meets
            // it.
            Game.Camera.ViewController.FocusOn(_targetShips.First(IsSignificantShipConditionMet),
                append: false, playSound: true);
        }

        public bool IsShipSignificant(Ship ship)
        {
            return _targetShips.Contains(ship) && IsSignificantShipConditionMet(ship);
        }

        /// <summary>
        /// Returns true when the set is empty or when no ship passes the script condition.
        /// </summary>
        private bool IsBountyCompleted()
        {
            foreach (Ship target in _targetShips)
            {
                if (IsSignificantShipConditionMet(target))
                    return false;
            }
            return true;
        }

        private bool IsSignificantShipConditionMet(Ship ship)
        {
            _significantShipConditionScope.SetVariable("ship", ship.ScriptAccess);
            // The script's result is cast to bool, so the condition script has to produce a
            // boolean.
            return (bool)Rules.SignificantShipCondition.Execute(_significantShipConditionScope);
        }
        
        private void AddTargetShip(Ship ship)
        {
            _targetShips.Add(ship);
            // The handler calls back into AddTargetShip, so fragments of fragments are tracked as
            // well.
            ship.StructureContiguity.ShipSplit += (oldShip, newShip) => { AddTargetShip(newShip); };
        }

        private Vector2D GetSpawnLocation()
        {
            // Centres the spawn on the first local player ship, or on the origin if there is none.
            Vector2D playerLoc = Game.Ships.LocalPlayerShips.FirstOrDefault()?.WorldCenter ?? Vector2D.Zero;
            float distance = App.Rand.Single(Rules.MinDistanceFromPlayer, Rules.MaxDistanceFromPlayer);
            // Picks a random direction and a distance between the rules' minimum and maximum from
            // the player.
            return playerLoc + Vector2D.FromAngle(App.Rand.Direction()) * distance;
        }        
    }
}
