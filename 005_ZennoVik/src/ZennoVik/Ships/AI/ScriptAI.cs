/*
 * Runs a script as a ship's AI by executing its compiled code against a scope built once per AI
 * instance. Before each run, Update rebinds the ship, its command queue, the game, the rules, the
 * shared random source and the persisted dictionary. It also binds MOVE and ATTACK, which queue
 * move and attack commands for this ship.
 */
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Serialization;
using Microsoft.Scripting.Hosting;
using ZennoVik.Ships.AI.States;
using ZennoVik.Ships.Commands;

namespace ZennoVik.Ships.AI
{
	class ScriptAI : ShipAI
	{
		readonly ScriptScope _scope;

		/// <summary>
		/// Script-owned state that stays between updates. It is serialized under the name Persist,
		/// and the script reaches it as the variable persist.
		/// </summary>
		[SerialAttribute(Alias = "Persist")]
		readonly Dictionary<string, object> _persist = new Dictionary<string, object>();

		public ScriptAIRules Rules
		{
			get { return (ScriptAIRules)base.Rules; }
		}

		public ScriptAI(ScriptAIRules rules)
			: base(rules)
		{
			// The scope is created from the rules' script once, so variables a script leaves in it
			// are still present on later updates.
			_scope = App.Scripts.CreateScope(rules.Script);
		}

		protected override void Update()
		{
			_scope.SetVariable("ship", Ship);
			_scope.SetVariable("commands", Ship.Commands);
			_scope.SetVariable("game", Game);
			_scope.SetVariable("rules", Rules);
			_scope.SetVariable("rand", App.Rand);
			_scope.SetVariable("persist", _persist);

			//Shortcuts
			_scope.SetVariable("MOVE", new System.Action<Vector2D, Direction?>(Move));
			_scope.SetVariable("ATTACK", new System.Action<Ship>(Attack));

			// All variables are set again just before each run, so the script always sees the
			// current ship and game.
			Rules.Script.Execute(_scope);
		}

		void Move(Vector2D loc, Direction? rot)
		{
			Ship.Commands.GiveCommand(new MoveCommand(Ship, loc, rot), false, false);
		}

		void Attack(Ship target)
		{
			Ship.Commands.GiveCommand(new AttackCommand(Ship, target), false, false);
		}
	}
}
