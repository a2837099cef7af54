/*
 * A ship-placement state that charges for the ship. A spot is valid only if the base state accepts
 * it, the player can afford the blueprint cost and no significant enemy ship lies within the
 * no-build radius. Placing the ship subtracts its cost from the player's money.
 */
using Halfling.Geometry;
using Halfling.Pooling;
using ZennoVik.Game.CreativeMode.SelectionStates;
using ZennoVik.Ships;

namespace ZennoVik.Game.BountyMode
{
    class BuyShipState : PlaceShipState
    {
        private readonly BountyModeRules _bmRules;

        public BuyShipState(GameRoot game, BountyModeRules bmRules)
            : base(game, null)
        {
            _bmRules = bmRules;
        }

        public override void DrawOverlay()
        {
            base.DrawOverlay();            

            // Shows the cost when the spot is clear of enemies and a red warning otherwise.
            if (!IsTooCloseToEnemy(PotentialShipLoc))
            {
                int cost = ShipPrototype.TotalBlueprintCost;
                DrawCostTextUnderCursor(cost, true);
            }
            else
            {
                DrawTextUnderCursor("<red>Too close to the enemy!</red>");
            }
        }

        protected override bool IsShipLocValid(Vector2D loc)
        {
            return base.IsShipLocValid(loc) && 
                ShipPrototype.TotalBlueprintCost <= _game.PlayerState.Money &&
                !IsTooCloseToEnemy(loc);
        }

        private bool IsTooCloseToEnemy(Vector2D loc)
        {
            // Looks for enemy ships that are significant and intersect a circle of
            // EnemyCloseNoBuildRadius around the location.
            Circle area = new Circle(loc, _bmRules.EnemyCloseNoBuildRadius);
            using (TempList<Ship> ships = TempList<Ship>.Alloc())
            {
                _game.Ships.FindIntersectingWith(area, ships, true, s => s.IsEnemiesWithLocalPlayer && s.IsSignificant);
                return ships.Count > 0;                
            }
        }

        protected override void OnShipPlaced(Ship ship)
        {
            base.OnShipPlaced(ship);
            // Money is taken only after the base placement has run.
            _game.PlayerState.Money -= ship.TotalBlueprintCost;
        }
    }
}
