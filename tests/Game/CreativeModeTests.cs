// Tests of creative mode and ship design: the design rules of the build toolbox, and ships and asteroids placed and
// controlled, with the mouse and keys as the player gives them.
#if ZENNOVIK_GAME
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Halfling;
using Halfling.Audio;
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
		/// The design rules, in live building (the toolbox's default), on a ship made with the menu bar's "New Ship" button
		/// and parts placed with left clicks: a part builds at once; a part may not go over a part it doesn't cover, into a
		/// part's prohibited zone (below a thruster) or outside the ship's borders, and the error sound of each refusal (as
		/// every sound that does not loop) ends; Ctrl+Z takes a part back down with its refund and Ctrl+Y builds it again; a
		/// corridor gets no automatic door to a hull that has one, but the door tool puts one on the wall between them;
		/// erasing a part takes its doors too.
		/// </summary>
		[Fact]
		public void DesignRulesOfTheBuildToolbox()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(CreativeModeTests), nameof(EditDesign));

			Assert.Equal(new[]
			{
				"hulls: blueprint hull(0,0 1x1) hull(1,0 1x1) doors 1 | built hull(0,0 1x1) hull(1,0 1x1) doors 1",
				"thruster: blueprint hull(0,0 1x1) hull(1,0 1x1) thruster(2,0 1x2) doors 1",
				"hull on thruster: refused",
				"hull below thruster: refused",
				"hull outside borders: refused",
				"sounds: all ended",
				"Ctrl+Z: blueprint hull(0,0 1x1) hull(1,0 1x1) doors 1 | built hull(0,0 1x1) hull(1,0 1x1) doors 1 | refund 100",
				"Ctrl+Y: blueprint hull(0,0 1x1) hull(1,0 1x1) thruster(2,0 1x2) doors 1 | built hull(0,0 1x1) hull(1,0 1x1) thruster(2,0 1x2) doors 1 | cost 100",
				"corridor: blueprint corridor(0,1 1x1) hull(0,0 1x1) hull(1,0 1x1) thruster(2,0 1x2) doors 1",
				"door: blueprint corridor(0,1 1x1) hull(0,0 1x1) hull(1,0 1x1) thruster(2,0 1x2) doors 2",
				"erase: blueprint hull(0,0 1x1) hull(1,0 1x1) thruster(2,0 1x2) doors 1 | built hull(0,0 1x1) hull(1,0 1x1) thruster(2,0 1x2) doors 1",
				"exited",
			}, result);
		}

		public static string[] EditDesign(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			var seen = new List<string>();
			Action<Action> step = act => { game.OnGameThread(() => { act(); return 0; }); game.WaitFrames(4); };
			Action<Func<Widget>> click = w => step(() => input.Click(Pixel(w()), InputButtonID.MouseLeft));
			Action<Func<ISelectionState, bool>> pick = tool => click(() => Find<ImageListItem>(root.Gui.RootWidget).First(w => tool(root.Gui.GetSelectionState(w))));
			Func<string, Func<ISelectionState, bool>> part = id => t => t is AddPartState p && p.Part.IDString == "player." + id;
			Action<string> tab = name => click(() => Find<ListItem>(root.Gui.RootWidget).First(t => t.Text == name));

			click(() => Find<Button>(root.Gui.RootWidget).First(b => b.Text == "New Ship"));
			Ship ship = game.OnGameThread(() => root.PlayerInput.SingleSelectedShip);
			Func<string, float, float, bool, string> place = (name, x, y, built) =>
			{
				int parts = game.OnGameThread(() => ship.BlueprintParts.Count);
				step(() => input.Click(root.Viewport.TransformScreenPointFromWorld(ship.TransformPointToWorld(new Vector2D(x, y))), InputButtonID.MouseLeft));
				return name + ": " + game.OnGameThread(() => ship.BlueprintParts.Count == parts && root.Gui.GetSelectionState() is AddPartState ? "refused" : Describe(ship, !built));
			};

			pick(part("hull"));
			place("hull", 0.5f, 0.5f, true);
			seen.Add(place("hulls", 1.5f, 0.5f, true));
			tab("Propulsion");
			pick(part("thruster"));
			seen.Add(place("thruster", 2.5f, 1f, false));
			tab("Structure");
			pick(part("hull"));
			seen.Add(place("hull on thruster", 2.5f, 1.5f, false));
			seen.Add(place("hull below thruster", 2.5f, 2.5f, false));
			seen.Add(place("hull outside borders", 50.5f, 0.5f, false));
			var sounds = new List<SoundInstance>();
			Func<bool> playing = () => game.OnGameThread(() => { sounds.Clear(); App.Audio.GetAllSoundInstances(sounds); return sounds.Any(s => !s.Loop); });
			for (int i = 0; i < 50 && playing(); i++)
				game.WaitFrames(4);
			seen.Add(playing() ? "sounds: one that doesn't loop never ends" : "sounds: all ended");

			Func<string, Key, string> key = (name, k) =>
			{
				int money = game.OnGameThread(() => root.PlayerState.Money);
				step(() => input.Press(Key.ViControl, k));
				return game.OnGameThread(() => name + ": " + Describe(ship, false) + (root.PlayerState.Money > money ? " | refund " + (root.PlayerState.Money - money) : " | cost " + (money - root.PlayerState.Money)));
			};
			seen.Add(key("Ctrl+Z", Key.ViZ));
			seen.Add(key("Ctrl+Y", Key.ViY));

			pick(part("corridor"));
			seen.Add(place("corridor", 0.5f, 1.5f, false));
			pick(t => t is AddDoorState);
			seen.Add(place("door", 0.5f, 1f, false));
			pick(t => t is RemovePartState);
			seen.Add(place("erase", 0.5f, 1.5f, true));
			return seen.ToArray();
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
			// the asteroid (the view zoomed out to fit it) goes in the corner of the world beside the toolbox farthest from the random ship
			step(() => { Vector2D s = on("basic"); input.Click(new Vector2D(s.X > 570 ? 370 : 770, s.Y > 300 ? 40 : 560), InputButtonID.MouseLeft); });
			seen.Add("asteroid: " + ships());
			return seen.ToArray();
		}

		#region Helpers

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

		#endregion
	}
}
#endif
