// Tests of creative mode and ship design: a new creative game, and the design rules of the build toolbox, driven
// through the toolbox's own tools (its add-part, add-door and erase states, its rotators, undo, redo and construct
// buttons) with the mouse put on a cell of the ship, as a frame's input does.
#if ZENNOVIK_GAME
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Halfling;
using Halfling.Input;
using ZennoVik.Game.CreativeMode.SelectionStates;
using Halfling.Geometry;
using Halfling.Gui;
using Xunit;
using ZennoVik.Game;
using ZennoVik.Game.Gui;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;

using static ZennoVik.Tests.GameWidgets;

namespace ZennoVik.Tests
{
	public class CreativeModeTests
	{
		/// <summary>
		/// Starts a creative game (settings InitState = NewGameCreativeMode), makes a new ship as the menu bar's
		/// "New Ship" button does, switches the build toolbox to blueprint mode, places a hull with its add-part tool,
		/// and commits with its construct button: the ship then has the part built.
		/// </summary>
		[Fact]
		public void CreativeGameBuildsAPartPlacedOnTheBlueprint()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(CreativeModeTests), nameof(PlaceAndCommit));

			Assert.Equal(new[] { "CreativeModeManager", "blueprint hull(0,0 1x1) | built ", "blueprint hull(0,0 1x1) | built hull(0,0 1x1)", "exited" }, result);
		}

		public static string[] PlaceAndCommit(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no game" };
			var seen = new List<string>();
			seen.Add(game.OnGameThread(() => root.Mode.GetType().Name));
			seen.Add(game.OnGameThread(() =>
			{
				Ship ship = NewShip(root);
				((ImageListItem)Field(root.Gui.ShipGui.BuildToolbox, "_editBlueprintsMode")).IsSelected = true;
				Click(root, ship, PartTool(root, "player.hull"), new Vector2D(0.5f, 0.5f));
				return Describe(ship, false);
			}));
			game.OnGameThread(() => Call(root.Gui.ShipGui.BuildToolbox, "OnConstructClicked"));
			game.WaitFrames(5);
			seen.Add(game.OnGameThread(() => Describe(root.PlayerInput.SingleSelectedShip, false)));
			return seen.ToArray();
		}

		/// <summary>
		/// The design rules, in live building (the toolbox's default): a part builds at once; a part may not go over a
		/// part it doesn't cover, into a part's prohibited zone (below a thruster) or outside the ship's borders;
		/// undo takes a part back down with its refund and redo builds it again; a quarter turn lays a 1x2 thruster
		/// 2x1; a corridor gets no automatic door to a hull that has one, but the door tool puts one on the wall between
		/// them; erasing a part takes its doors too.
		/// </summary>
		[Fact]
		public void DesignRulesOfTheBuildToolbox()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(CreativeModeTests), nameof(EditDesign));

			Assert.Equal(new[]
			{
				"hulls: blueprint hull(0,0 1x1) hull(1,0 1x1) doors 1 | built hull(0,0 1x1) hull(1,0 1x1) doors 1",
				"thruster: blueprint hull(0,0 1x1) hull(1,0 1x1) thruster(3,0 1x2) doors 1",
				"hull on thruster: refused",
				"hull below thruster: refused",
				"hull outside borders: refused",
				"undo: blueprint hull(0,0 1x1) hull(1,0 1x1) doors 1 | built hull(0,0 1x1) hull(1,0 1x1) doors 1 | refund 100",
				"redo: blueprint hull(0,0 1x1) hull(1,0 1x1) thruster(3,0 1x2) doors 1 | built hull(0,0 1x1) hull(1,0 1x1) thruster(3,0 1x2) doors 1 | cost 100",
				"turned thruster: blueprint hull(0,0 1x1) hull(1,0 1x1) thruster(3,0 1x2) thruster(8,5 2x1) doors 1",
				"corridor: blueprint corridor(0,1 1x1) hull(0,0 1x1) hull(1,0 1x1) thruster(3,0 1x2) thruster(8,5 2x1) doors 1",
				"door: blueprint corridor(0,1 1x1) hull(0,0 1x1) hull(1,0 1x1) thruster(3,0 1x2) thruster(8,5 2x1) doors 2",
				"erase: blueprint corridor(0,1 1x1) hull(0,0 1x1) thruster(3,0 1x2) thruster(8,5 2x1) doors 1 | built corridor(0,1 1x1) hull(0,0 1x1) thruster(3,0 1x2) thruster(8,5 2x1) doors 1",
				"exited",
			}, result);
		}

		public static string[] EditDesign(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no game" };
			return game.OnGameThread(() =>
			{
				var seen = new List<string>();
				Ship ship = NewShip(root);
				BuildToolbox toolbox = root.Gui.ShipGui.BuildToolbox;
				AddPartState hull = PartTool(root, "player.hull");
				AddPartState thruster = PartTool(root, "player.thruster");
				Func<string, BaseBuildState, Vector2D, bool, string> click = (step, tool, at, built) =>
				{
					int parts = ship.BlueprintParts.Count;
					Click(root, ship, tool, at);
					return step + ": " + (ship.BlueprintParts.Count == parts && tool is AddPartState ? "refused" : Describe(ship, !built));
				};

				Click(root, ship, hull, new Vector2D(0.5f, 0.5f));
				seen.Add(click("hulls", hull, new Vector2D(1.5f, 0.5f), true));
				seen.Add(click("thruster", thruster, new Vector2D(3.5f, 1f), false));
				seen.Add(click("hull on thruster", hull, new Vector2D(3.5f, 1.5f), false));
				seen.Add(click("hull below thruster", hull, new Vector2D(3.5f, 2.5f), false));
				seen.Add(click("hull outside borders", hull, new Vector2D(50.5f, 0.5f), false));

				int money = root.PlayerState.Money;
				Call(toolbox, "OnUndoClicked");
				seen.Add("undo: " + Describe(ship, false) + " | refund " + (root.PlayerState.Money - money));
				money = root.PlayerState.Money;
				Call(toolbox, "OnRedoClicked");
				seen.Add("redo: " + Describe(ship, false) + " | cost " + (money - root.PlayerState.Money));

				root.Gui.PartRotation++;
				seen.Add(click("turned thruster", thruster, new Vector2D(9f, 5.5f), false));

				seen.Add(click("corridor", PartTool(root, "player.corridor"), new Vector2D(0.5f, 1.5f), false));
				seen.Add(click("door", Tool<AddDoorState>(root, s => true), new Vector2D(0.5f, 1f), false));
				seen.Add(click("erase", Tool<RemovePartState>(root, s => true), new Vector2D(1.5f, 0.5f), true));
				return seen.ToArray();
			});
		}

		/// <summary>
		/// Creative mode with the mouse and keys (ship:player index, * selected): the menu bar's "Saved Ships" opens its
		/// toolbox, a click on a saved design and one in the world place it for Player 1 (index 0); "Random Ships" places a
		/// generated ship the same way; Escape puts the tool down and a left click selects the first ship again. A right
		/// click in the world orders it there (Player 1 still controls it); Delete asks before removing it (Escape keeps
		/// it), Shift+Delete removes it without asking; Ctrl+Alt+2 plays as Player 2; "Doodads" places an asteroid (no player).
		/// </summary>
		[Fact]
		public void ShipsAndAsteroidsArePlacedAndControlledWithTheMouseAndKeys()
		{
			string starter = Path.Combine(Path.GetDirectoryName(typeof(GameRunner).Assembly.Location), "..", "..", "..", "build", "ZennoVik", "Data", "Ships", "starter.ship.png");
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(CreativeModeTests), nameof(PlaceAndControl),
				new Dictionary<string, string> { { "ZennoVik/Saved Ships/Starter.ship.png", starter } });

			Assert.Equal(new[]
			{
				"saved: Ship: Starter:0*",
				"random: Ship: Starter:0 Ship: basic:0*",
				"Escape, click: Ship: Starter:0* Ship: basic:0",
				"right click: GameRoot Ship: Starter:0*(MoveCommand) Ship: basic:0",
				"Delete: TwoButtonDialog, Escape: GameRoot Ship: Starter:0*(MoveCommand) Ship: basic:0",
				"Shift+Delete: GameRoot Ship: basic:0",
				"Ctrl+Alt+2: Player 2",
				"asteroid: Ship: basic:0 Ship: :-1",
				"exited",
			}, result);
		}

		public static string[] PlaceAndControl(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			var seen = new List<string>();
			Action<Action> step = act => { game.OnGameThread(() => { act(); return 0; }); game.WaitFrames(4); };
			Action<Func<Widget>> click = w => step(() => input.Click(Pixel(w()), InputButtonID.MouseLeft));
			Func<string, Func<Widget>> button = text => () => Find<Button>(root.Gui.RootWidget).Where(b => b.IsRenderingActive).Cast<Widget>().Concat(Find<ListItem>(root.Gui.RootWidget)).First(b => b.IsRenderingActive && ((dynamic)b).Text == text);
			Func<string> ships = () => game.OnGameThread(() => string.Join(" ", root.Ships.Select(s => s.Name + ":" + s.Metadata.PlayerIndex + (s.IsSelected ? "*" : "") + (s.Commands.CurrentCommand != null ? "(" + s.Commands.CurrentCommand.GetType().Name + ")" : ""))));
			Func<string> top = () => game.OnGameThread(() => App.Director.PeekState().GetType().Name);

			click(button("Saved Ships"));
			click(() => Find<ImageListItem>(root.Gui.RootWidget).First(w => w.IsRenderingActive && root.Gui.GetSelectionState(w)?.GetType() == typeof(PlaceShipState)));
			step(() => input.Click(new Vector2D(450, 300), InputButtonID.MouseLeft));
			seen.Add("saved: " + ships());
			click(button("Random Ships"));
			click(() => Find<ListItem>(root.Gui.RootWidget).First(w => w.IsRenderingActive && root.Gui.GetSelectionState(w) is PlaceGeneratedShipState));
			step(() => input.Click(new Vector2D(700, 300), InputButtonID.MouseLeft));
			seen.Add("random: " + ships());
			Func<string, Vector2D> on = name => root.Viewport.TransformScreenPointFromWorld(root.Ships.First(s => s.Name.EndsWith(name)).WorldCenter);
			step(() => input.Press(Key.ViEscape));
			step(() => input.Click(on("Starter"), InputButtonID.MouseLeft));
			seen.Add("Escape, click: " + ships());
			step(() => input.Click(on("Starter") + new Vector2D(0, 150), InputButtonID.MouseRight));
			seen.Add("right click: " + top() + " " + ships());
			step(() => input.Press(Key.ViDelete));
			string asked = top();
			step(() => input.Press(Key.ViEscape));
			seen.Add("Delete: " + asked + ", Escape: " + top() + " " + ships());
			step(() => input.Press(Key.ViShift, Key.ViDelete));
			seen.Add("Shift+Delete: " + top() + " " + ships());
			step(() => input.Press(Key.ViControl, Key.ViAlt, Key.ViD2));
			seen.Add("Ctrl+Alt+2: Player " + (game.OnGameThread(() => root.PlayerState.LocalPlayerIndex) + 1));
			click(button("Doodads"));
			click(() => Find<ImageListItem>(root.Gui.RootWidget).First(w => w.IsRenderingActive && root.Gui.GetSelectionState(w) is PlaceAsteroidState));
			step(() => input.Click(new Vector2D(420, 100), InputButtonID.MouseLeft));
			seen.Add("asteroid: " + ships());
			return seen.ToArray();
		}

		#region Helpers

		/// <summary>Makes a new player ship as creative mode's "New Ship" button does, and returns it (selected).</summary>
		private static Ship NewShip(GameRoot root)
		{
			Call(root.Mode, "OnNewShipClicked");
			return root.PlayerInput.SingleSelectedShip;
		}

		private static AddPartState PartTool(GameRoot root, string id)
		{
			return Tool<AddPartState>(root, s => s.Part.IDString == id);
		}

		/// <summary>The toolbox's tool (selection state) of the given kind.</summary>
		private static T Tool<T>(GameRoot root, Func<T, bool> which) where T : class
		{
			return root.Gui.SelectionStates.Values.OfType<T>().First(which);
		}

		/// <summary>Clicks a build tool once with the mouse at a point of the ship, as a frame's input does.</summary>
		private static void Click(GameRoot root, Ship ship, BaseBuildState tool, Vector2D shipPoint)
		{
			typeof(GameRoot).GetProperty("WorldMouseLoc").SetValue(root, ship.TransformPointToWorld(shipPoint));
			tool.ExecuteInteraction = () => true;
			tool.Input();
			tool.ExecuteInteraction = () => false;
			tool.Input();
		}

		private static string Describe(Ship ship, bool blueprintOnly)
		{
			string blueprint = "blueprint " + string.Join(" ", ship.BlueprintParts.Select(p => Describe(p.Rules.IDString, p.Rect)).OrderBy(d => d));
			string built = "built " + string.Join(" ", ship.Parts.Select(p => Describe(p.Rules.IDString, p.Rect)).OrderBy(d => d));
			if (ship.BlueprintDoors.Any() || ship.Doors.Any())
			{
				blueprint += " doors " + ship.BlueprintDoors.Count();
				built += " doors " + ship.Doors.Count();
			}
			return blueprintOnly ? blueprint : blueprint + " | " + built;
		}

		private static string Describe(string id, IntRect rect)
		{
			return id.Substring(id.IndexOf('.') + 1) + "(" + rect.X + "," + rect.Y + " " + rect.Width + "x" + rect.Height + ")";
		}

		private static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		#endregion
	}
}
#endif
