/*
 * Upgrades an object-text saved game in place to format version 6, one version step at a time.
 * Each step rewrites the node tree and returns the next version, which Upgrade then writes back
 * into Version. A missing Version field counts as 0, and any version other than 1 through 6 throws
 * IncompatibleSavedGameVersionException. The steps must run in order because each expects the
 * layout the previous one produced.
 */
using Halfling;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using ZennoVik.Ships;
using System;
using System.Collections.Generic;
using ZennoVik.Game.CreativeMode;
using List = Halfling.ObjectText.OTListNode;

namespace ZennoVik.Game
{
	internal static class SavedGameUpgrader
	{
		public static void Upgrade(ObjectTextFile otf)
		{
			int version = otf.Contains("Version")
				? App.ObjectTextSerializer.Read<int>(otf, "Version")
				: 0;

			while (version != 6)
			{
				switch (version)
				{
					case 1: version = UpdateDataFromVersion1(otf); break;
					case 2: version = UpdateDataFromVersion2(otf); break;
					case 3: version = UpdateDataFromVersion3(otf); break;
					case 4: version = UpdateDataFromVersion4(otf); break;
					case 5: version = UpdateDataFromVersion5(otf); break;
					default: throw new IncompatibleSavedGameVersionException($"That saved game is incompatible with this version of {"ZennoVik"}. Sorry!");
				}

				// Writing the version after each step keeps the Version field matched to the
				// current layout, and a file already at 6 is left untouched.
				App.ObjectTextSerializer.Write(otf, "Version", version);
			}
		}

		private static int UpdateDataFromVersion1(ObjectTextFile otf)
		{
			var reader = new ObjectTextSerialReader(otf, "", App.ObjectTextSerializer);
			string gameModeClass = reader.ReadOptional("GameRoot/GameMode/Class", "None");
			bool hasSandbox = reader.ReadOptional("HasSandbox", false);

			// A creative-mode manager and the creative starting money are added only to a sandbox
			// save that has no game mode.
			if (hasSandbox && gameModeClass == "None")
			{
				GameModeManager gameMode = new CreativeModeManager();
				App.ObjectTextSerializer.Write(otf, "GameRoot/GameMode", gameMode);

				App.ObjectTextSerializer.Write(otf, "GameRoot/Money", ZennoVikApp.Rules.CreativeMode.StartingMoney);
			}

			return 2;
		}

		private static int UpdateDataFromVersion2(ObjectTextFile otf)
		{
			Group game = (Group)otf["GameRoot"];
			IGroupedNode camLoc = ((Group)otf)["CameraLocation"];
			// Each camera node is removed from the file root and re-added under GameRoot by
			// reparsing its defining text.
			otf.LocalChildren.Remove(camLoc);
			game.LocalChildren.Add(camLoc.GetDefiningText());
			IGroupedNode camScale = ((Group)otf)["CameraScale"];
			otf.LocalChildren.Remove(camScale);
			game.LocalChildren.Add(camScale.GetDefiningText());
			IGroupedNode camRot = ((Group)otf)["CameraRotation"];
			otf.LocalChildren.Remove(camRot);
			game.LocalChildren.Add(camRot.GetDefiningText());

			return 3;
		}

		private static int UpdateDataFromVersion3(ObjectTextFile otf)
		{
			Group root = (Group)otf["GameRoot"];
			// This adds an empty Camera group and takes the first node that Add returns. Location
			// and Scale are renamed before their text is copied, so they arrive under the new
			// names, while CameraRotation stays on GameRoot.
			Group cam = (Group)root.LocalChildren.Add("Camera{}")[0];
			IGroupedNode camLoc = root["CameraLocation"];
			root.LocalChildren.Remove(camLoc);
			camLoc.Name = "Location";
			cam.LocalChildren.Add(camLoc.GetDefiningText());
			IGroupedNode camScale = root["CameraScale"];
			root.LocalChildren.Remove(camScale);
			camScale.Name = "Scale";
			cam.LocalChildren.Add(camScale.GetDefiningText());

			return 4;
		}

		private static int UpdateDataFromVersion4(ObjectTextFile otf)
		{
			Group game = (Group)otf["GameRoot"];
			// Every child of GameRoot moves to the file root, so GameRoot itself remains but is
			// left empty.
			while (game.LocalChildren.Count > 0)
			{
				IGroupedNode node = game.LocalChildren[0];
				game.LocalChildren.Remove(node);
				otf.LocalChildren.Add(node.GetDefiningText());
			}

			return 5;
		}

		private static int UpdateDataFromVersion5(ObjectTextFile otf)
		{
			List ships = (List)otf["Ships"];
			for (int i = 0; i < ships.Count; i++)
			{
				Group ship = (Group)ships[i];

				// Copy components with idle jobs' assigned crew
				var components = new Dictionary<string, Group>();

				List parts = (List)ship.FindAtPath("Parts/Parts");
				for (int j = 0; j < parts.Count; j++)
				{
					Group part = (Group)parts[j];

					INode tempAssignedCrew;
					// Crew assigned to a part's idle job are indexed by UniqueID, and a UniqueID
					// that repeats across parts makes Dictionary.Add throw.
					if (part.TryFindAtPath("Components/CrewIdler/IdleJob/AssignedCrew", out tempAssignedCrew))
					{
						List assignedCrew = (List)tempAssignedCrew;
						for (int k = 0; k < assignedCrew.Count; k++)
						{
							Group crew = (Group)assignedCrew[k];
							string uniqueId = ((Field)crew["UniqueID"]).Value;
							components.Add(uniqueId, crew);
						}
					}
				}

				// Replace parts of crew's components with idle jobs' assigned crew
				List shipCrew = (List)ship.FindAtPath("Crew/Crew");
				for (int j = 0; j < shipCrew.Count; j++)
				{
					Group crew = (Group)shipCrew[j];
					string uniqueId = ((Field)crew["UniqueID"]).Value;
					Group savedComponent;
					// A matched crew entry loses its UniqueID field and gains a copy of each child
					// of the saved idle-job crew group.
					if (components.TryGetValue(uniqueId, out savedComponent))
					{
						crew.LocalChildren.Remove("UniqueID");
						for (int k = 0; k < savedComponent.Count; k++)
						{
							crew.LocalChildren.Add(savedComponent.LocalChildren[k].GetDefiningText());
						}
					}
				}
			}

			return 6;
		}
	}

	public class IncompatibleSavedGameVersionException : Exception
	{
		public IncompatibleSavedGameVersionException(string message) : base(message)
		{ }
	}
}
