/*
 * Console tool that upgrades a game mod's data files. It checks for the game's installation folder
 * and makes it the working directory, then copies the mod folder to a sibling "_upgraded" folder.
 * Every .txt file in the copy gets regex path rewrites. The mod's Actions are then walked from its
 * mod.txt to the ships, parts, weapon components and bullets it adds, and each one that lies
 * outside the installation folder is restructured in its ObjectText tree and saved. Static sets
 * ensure each node is upgraded at most once per run, and s_authorID must be read from mod.txt
 * before any bullet is upgraded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Halfling;
using Halfling.ObjectText;
using Halfling.Rendering2D;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Microsoft.VisualBasic.FileIO;

namespace CosmoteerModUpgrader
{
	class Program
	{
		/// <summary>
		/// Shared serializer used for every typed read and write of ObjectText values in this
		/// program.
		/// </summary>
		private static readonly ObjectTextSerializer s_ots = new ObjectTextSerializer(true);

		/// <summary>
		/// Keyed by PathWithFile. HashSet.Add returns false for a key already seen, which is how
		/// ships, parts and bullets reached through several actions or references are upgraded only
		/// once.
		/// </summary>
		private static readonly HashSet<string> s_upgradedShips = new HashSet<string>();
		private static readonly HashSet<string> s_upgradedParts = new HashSet<string>();
		private static readonly HashSet<string> s_upgradedBullets = new HashSet<string>();

		/// <summary>
		/// First dot-separated segment of the mod's ID. It is set in UpgradeMod and used by
		/// DoBulletUpgrade to prefix bullet IDs.
		/// </summary>
		private static string s_authorID;

		/// <summary>
		/// Every exception is caught and printed, and the final key wait keeps the console window
		/// open so the output can be read.
		/// </summary>
		static void Main(string[] args)
		{
			Console.WriteLine("COSMOTEER MOD UPGRADER");
			Console.WriteLine("0.14.1 -> 0.14.2  (v4)");
			Console.WriteLine("-------------------------------");
			try
			{
				SubMain(args);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			Console.Write("Press any key to exit...");
			Console.ReadKey();
		}

		private static void SubMain(string[] args)
		{
			// The working directory has to be the installation folder. "./Data/rules.txt" in
			// UpgradeMod is opened relative to it, and IsVanillaFile treats everything under it as
			// the game's own data.
			if (!File.Exists("Cosmoteer.exe"))
			{
				Console.Write("Enter the path of Cosmoteer's installation folder: ");
				// Surrounding whitespace and quotes are removed so a pasted quoted path is
				// accepted. The path is applied before it is checked, so a relative mod path given
				// afterwards resolves against this new folder.
				Environment.CurrentDirectory = Console.ReadLine().Trim().Trim('"').Trim();
				if (!File.Exists("Cosmoteer.exe"))
				{
					Console.Error.WriteLine("That directory does not appear to be the Cosmoteer installation directory!");
					return;
				}
			}

			string modPath;
			// The first command-line argument, if given, replaces the prompt for the mod folder.
			if (args.Length >= 1) modPath = args[0];
			else
			{
				Console.Write("Enter the the path of the folder containing your mod's mod.txt file: ");
				modPath = Console.ReadLine().Trim().Trim('"').Trim();
			}

			if (!Directory.Exists(modPath))
			{
				Console.Error.WriteLine("That directory does not exist!");
				return;
			}
			string modFile = Path.Combine(modPath, "mod.txt");
			if (!File.Exists(modFile))
			{
				Console.Error.WriteLine("That directory does not contain a mod.txt file.");
				return;
			}

			// From here on, modPath and modFile point at the copy, so the original mod folder is
			// never edited.
			CopyModFolder(ref modPath, out modFile);
			UpgradeMod(modFile);

			Console.WriteLine("Mod upgrade finished!");
		}

		private static void CopyModFolder(ref string modPath, out string modFile)
		{
			// Trailing separators are trimmed so GetFileName returns the folder's own name. For
			// example, "C:\mods\foo\" gives name "foo", parent "C:\mods" and copy
			// "C:\mods\foo_upgraded".
			modPath = modPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string modName = Path.GetFileName(modPath);
			string modParent = Path.GetDirectoryName(modPath);
			string newModName = $"{modName}_upgraded";
			string newModPath = Path.Combine(modParent, newModName);

			// Any copy left by an earlier run is deleted first, because CopyDirectory would
			// otherwise merge into it.
			if (Directory.Exists(newModPath))
			{
				Console.WriteLine($"Deleting existing '{newModName}' directory...");
				Directory.Delete(newModPath, true);
			}
			Console.WriteLine($"Copying mod folder to '{newModPath}'...");

			FileSystem.CopyDirectory(modPath, newModPath);

			modPath = newModPath;
			modFile = Path.Combine(modPath, "mod.txt");
		}

		private static void UpgradeMod(string modFile)
		{
			// The text rewrites run on every .txt file before anything is parsed, so the tree
			// loaded below already sees the renamed paths.
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(modFile), "*.txt", System.IO.SearchOption.AllDirectories))
			{
				DoFilePathReplacements(file);
				DoConstReplacements(file);
			}

			// mod.txt is loaded by resolving "<path>" from the game's rules.txt file, presumably
			// so references in the mod resolve against the game's data.
			var modTxt = (OTFile)new OTFile(@"./Data/rules.txt").FindAtPath($"<{modFile}>", true);
			// For example, an ID of "someone.mymod" gives "someone".
			s_authorID = s_ots.ReadFromPath<string>(modTxt, "ID").Split('.')[0];
			Console.WriteLine("Mod ID is: " + s_authorID);

			DoModActionUpgrades(modTxt);

			modTxt.Save();
		}

		/// <summary>
		/// Rewrites paths to renamed game assets, both in the "./Data/" form and in the "= &lt;" or
		/// "= "&lt;" reference form. The whole file is rewritten even when nothing matched.
		/// </summary>
		private static void DoFilePathReplacements(string modFile)
		{
			Console.WriteLine($"Doing file path replacements in '{modFile}'...");

			string fileText = File.ReadAllText(modFile);

			void _Replace(string text, string withText, bool regex)
			{
				// Literal text is escaped. Regex.Escape leaves "/" alone, so the next step can
				// still find it.
				string find = regex ? text : Regex.Escape(text);
				// Each "/" in the pattern matches either "/" or "\", so paths written with either
				// separator are found.
				find = find.Replace("/", @"(?:/|\\)");
				// Group 1 captures the prefix, "./Data/" or "=" followed by optional whitespace,
				// an optional quote and "<". The replacement puts it back through ${1}, so only
				// the path after it changes.
				find = @"(\./Data/|\=\s*\""?\<)" + find;
				// A word boundary is added only when the text ends in a word character. For
				// example, "…/laser_bolt_hit.txt" then won't match inside "…/laser_bolt_hit.txtx",
				// while patterns ending in "/" already stop at the slash.
				if (char.IsLetterOrDigit(text[text.Length - 1]) || text[text.Length - 1] == '_')
					find += @"\b";

				var regex2 = new Regex(find, RegexOptions.IgnoreCase);
				fileText = regex2.Replace(fileText, "${1}" + withText);
			}

			// The order matters. The folder rename runs first, and the file rename then looks
			// inside the new folder name, so it only matches paths the first call has already
			// rewritten.
			void _ReplacePart(string oldID, string newID)
			{
				_Replace($"ships/terran/{oldID}/", $"ships/terran/{newID}/", false);
				_Replace($"ships/terran/{newID}/{oldID}.txt", $"ships/terran/{newID}/{newID}.txt", false);
			}

			void _ReplaceBullet(string oldID, string newID)
			{
				_Replace($"shots/{oldID}/", $"shots/{newID}/", false);
				_Replace($"shots/{newID}/{oldID}.txt", $"shots/{newID}/{newID}.txt", false);
			}

			// "ships/terran/laser_blaster/" includes the trailing slash, so it does not match
			// "laser_blaster_small/" in a file that was already upgraded.
			_ReplacePart("laser_blaster", "laser_blaster_small");

			_ReplaceBullet("laser_bolt", "laser_bolt_small");

			// bullet penetrate -> hit
			_Replace("shots/bullet_large/particles/bullet_penetrate_large.txt", "shots/bullet_large/particles/bullet_hit_large.txt", false);
			_Replace("shots/bullet_med/particles/bullet_penetrate_med.txt", "shots/bullet_med/particles/bullet_hit_med.txt", false);

			// laser bolt renames
			_Replace("shots/laser_bolt_small/particles/laser_bolt_flash.txt", "shots/laser_bolt_small/particles/laser_bolt_small_flash.txt", false);
			_Replace("shots/laser_bolt_small/particles/laser_bolt_glow.txt", "shots/laser_bolt_small/particles/laser_bolt_small_glow.txt", false);
			_Replace("shots/laser_bolt_small/particles/laser_bolt_hit.png", "shots/laser_bolt_small/particles/laser_bolt_small_hit.png", false);
			_Replace("shots/laser_bolt_small/particles/laser_bolt_hit.txt", "shots/laser_bolt_small/particles/laser_bolt_small_hit.txt", false);
			_Replace("shots/laser_bolt_small/particles/laser_bolt_hit_struct.txt", "shots/laser_bolt_small/particles/laser_bolt_small_hit_struct.txt", false);
			_Replace("shots/laser_bolt_small/particles/laser_bolt_sparks.txt", "shots/laser_bolt_small/particles/laser_bolt_small_sparks.txt", false);

			// laser blaster small renames
			_Replace("ships/terran/laser_blaster_small/particles/laser_blaster_shoot.txt", "ships/terran/laser_blaster_small/particles/laser_blaster_small_shoot.txt", false);
			_Replace("ships/terran/laser_blaster_small/particles/laser_blaster_shoot.png", "ships/terran/laser_blaster_small/particles/laser_blaster_small_shoot.png", false);

			File.WriteAllText(modFile, fileText);
		}

		private static void DoConstReplacements(string modFile)
		{
		}

		/// <summary>
		/// Only Add and AddMany actions whose AddTo is the game's parts list or ship list are
		/// followed. Other actions and targets are skipped.
		/// </summary>
		private static void DoModActionUpgrades(OTFile modTxt)
		{
			if (!modTxt.ExistsAtPath("Actions", true)) return;

			foreach (OTGroupNode action in (OTListNode)modTxt["Actions"])
			{
				string actionType = s_ots.ReadFromPath<string>(action, "Action");
				switch (actionType)
				{
					case "AddMany":
						// AddTo is lowercased and "<./data/" is collapsed to "<", so
						// "<./Data/ships/terran/terran.txt>/terran/parts" and
						// "<ships/terran/terran.txt>/terran/parts" give the same case label.
						switch (s_ots.ReadFromPath<string>(action, "AddTo").ToLower().Replace("<./data/", "<"))
						{
							case "<ships/terran/terran.txt>/terran/parts":
								Console.WriteLine("Upgrading parts...");
								foreach (IOTListedNode partItem in (OTListNode)action.FindAtPath("ManyToAdd", true))
								{
									var partRef = partItem as OTReferenceNode;
									// Entries that are not references are skipped, as are part
									// references whose target starts with "<./". FindFinalTarget
									// follows the chain of references to the part's group node.
									if (partRef == null || partRef.Target.StartsWith("<./")) continue;
									DoPartUpgrade((OTGroupNode)partRef.FindFinalTarget());
								}
								break;

							case "<rules.txt>/ships":
								Console.WriteLine("Upgrading ships...");
								foreach (IOTListedNode shipItem in (OTListNode)action.FindAtPath("ManyToAdd", true))
								{
									var shipRef = shipItem as OTReferenceNode;
									if (shipRef == null) continue;
									DoShipUpgrade((OTGroupNode)shipRef.FindFinalTarget());
								}
								break;
						}
						break;

					case "Add":
						switch (s_ots.ReadFromPath<string>(action, "AddTo").ToLower().Replace("<./data/", "<"))
						{
							case "<ships/terran/terran.txt>/terran/parts":
								var partRef = action.FindAtPath("ToAdd", true) as OTReferenceNode;
								// This continue is inside a switch, so it moves on to the next
								// action in the foreach.
								if (partRef == null || partRef.Target.StartsWith("<./")) continue;
								DoPartUpgrade((OTGroupNode)partRef.FindFinalTarget());
								break;

							case "<rules.txt>/ships":
								var shipRef = action.FindAtPath("ToAdd", true) as OTReferenceNode;
								if (shipRef == null) continue;
								DoShipUpgrade((OTGroupNode)shipRef.FindFinalTarget());
								break;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Each ship is saved only after all of its parts have been upgraded. Those parts may live
		/// in other files, which DoPartUpgrade saves on its own.
		/// </summary>
		private static void DoShipUpgrade(OTGroupNode shipNode)
		{
			// Ships defined under the installation folder are left untouched.
			if (IsVanillaFile(shipNode)) return;
			if (!s_upgradedShips.Add(shipNode.PathWithFile)) return;
			Console.WriteLine($"Upgrading ship '{shipNode.FileRoot.FilePath}'...");

			if (shipNode.Contains("Parts"))
			{
				Console.WriteLine($"Upgrading parts for ship '{shipNode.FileRoot.FilePath}'...");
				foreach (IOTListedNode partItem in (OTListNode)shipNode["Parts"])
				{
					var partRef = partItem as OTReferenceNode;
					if (partRef == null || partRef.Target.StartsWith("<./")) continue;
					DoPartUpgrade((OTGroupNode)partRef.FindFinalTarget());
				}
			}

			shipNode.FileRoot.Save();
		}

		/// <summary>
		/// Renames penetration resistance into an initial/continuing pair, adds "bounty_objective"
		/// to reactor parts and restructures weapon components. The part's file is then saved.
		/// </summary>
		private static void DoPartUpgrade(OTGroupNode partNode)
		{
			if (IsVanillaFile(partNode)) return;
			if (!s_upgradedParts.Add(partNode.PathWithFile)) return;
			Console.WriteLine($"Upgrading part '{partNode.FileRoot.FilePath}'...");

			if (partNode.LocalChildren.TryGetNode("PenetrationResistance", out var penetrationResistance))
			{
				// The rename is done before the replacement below, whose text is built from
				// penetrationResistance.Name.
				penetrationResistance.Name = "InitialPenetrationResistance";

				if (penetrationResistance is OTGroupNode penetrationResistanceGroup)
				{
					string body = penetrationResistanceGroup.GetBodyText();

					// A group value is rewritten as a list. For example, with body "A = 1" the
					// line becomes "InitialPenetrationResistance = [{A = 1}, &0]", where the
					// tripled braces give literal braces.
					partNode.LocalChildren.Replace(penetrationResistance, $"{penetrationResistance.Name} = [{{{body}}}, &0]");
				}

				// When the part opts into per-tile resistance, a ContinuingPenetrationResistance
				// that references the initial value is inserted right after it.
				if (s_ots.ReadOptionalFromPath<bool>(partNode, "UsePerTilePenetrationResistance", false))
				{
					partNode.LocalChildren.Insert(partNode.LocalChildren.IndexOf(penetrationResistance) + 1, $"ContinuingPenetrationResistance = &InitialPenetrationResistance\n\t");
				}
			}

			if (partNode.LocalChildren.TryGetNode("TypeCategories", out var typeCategories))
			{
				if (typeCategories is OTListNode typeCategoriesList)
				{
					foreach (IOTListedNode typeCategoryItem in typeCategoriesList)
					{
						var typeCategory = typeCategoryItem as OTFieldNode;
						// "bounty_objective" is appended at most once, after the first "reactor"
						// entry is found.
						if (typeCategory != null && typeCategory.Value == "reactor")
						{
							typeCategoriesList.LocalChildren.Add("bounty_objective");
							break;
						}
					}
				}
			}
			
			var components = (OTGroupNode)partNode["Components"];
			// Components are only edited when they are defined in the part's own file. Components
			// pulled in from another file are left as they are.
			if (components.FileRoot == partNode.FileRoot)
			{
				DoPartComponentUpgrades1(components);
				DoPartComponentUpgrades2(components);
			}

			partNode.FileRoot.Save();
		}

		/// <summary>
		/// For each TurretWeapon or FixedWeapon, creates a sibling "&lt;Name&gt;Emitter" component
		/// that inherits from "&lt;Name&gt;/OldEmitter" and moves firing-related fields onto it.
		/// DoPartComponentUpgrades2 must run afterwards, because it renames Emitter to OldEmitter
		/// and points the weapon at the new component.
		/// </summary>
		private static void DoPartComponentUpgrades1(OTGroupNode components)
		{
			// The loop runs over a copy of the children because new emitter components are
			// inserted into components.LocalChildren while it iterates.
			foreach (IOTGroupedNode node in new List<IOTGroupedNode>(components.LocalChildren))
			{
				var component = node as OTGroupNode;
				if (component == null) continue;
				string type = s_ots.ReadFromPath<string>(component, "Type");

				switch (type)
				{
					case "TurretWeapon":
					case "FixedWeapon":
					{
						Console.WriteLine("Upgrading weapon component (step 1)...");

						// Rewiring happens before the emitter is created, so its ChainedTo,
						// FireTrigger and GetTargetFrom fields, which name the weapon, are not
						// redirected to the emitter.
						RewireTriggersAndToggles(components, component.Name, $"{component.Name}Emitter");

						string emitterType = s_ots.ReadFromPath<string>(component, "Emitter/Type");
						if (emitterType == "Bullet")
							DoBulletUpgrade((OTGroupNode)component.FindAtPath("Emitter/Bullet", true));

						// The emitter is inserted directly after its weapon. Insert parses the
						// text and returns the new nodes, and [0] is the emitter group itself.
						OTGroupNode createdEmitter = (OTGroupedGroupNode)components.LocalChildren.Insert(components.LocalChildren.IndexOf(component) + 1, $"{component.Name}Emitter : {component.Name}/OldEmitter {{}}\n\n\t\t")[0];

						createdEmitter.LocalChildren.Add($"Type = {emitterType}Emitter");
						if (component.ExistsAtPath("SpawnLoc", true))
						{
							// SpawnLoc is copied under the name Location and then removed from the
							// weapon.
							createdEmitter.LocalChildren.Add(component["SpawnLoc"].GetDefiningText())[0].Name = "Location";
							component.LocalChildren.Remove("SpawnLoc");
						}
						createdEmitter.LocalChildren.Add($"ChainedTo = {component.Name}");
						// An explicit FireTrigger is copied across. Without one, the emitter fires
						// on the weapon itself.
						if (component.ExistsAtPath("FireTrigger", true))
							createdEmitter.LocalChildren.Add(component["FireTrigger"].GetDefiningText());
						else
							createdEmitter.LocalChildren.Add($"FireTrigger = {component.Name}");
						createdEmitter.LocalChildren.Add($"GetTargetFrom = {component.Name}");
						if (component.ExistsAtPath("OperationalToggle", true))
							createdEmitter.LocalChildren.Add(component["OperationalToggle"].GetDefiningText());
						if (component.ExistsAtPath("InvertOperationalToggle", true))
							createdEmitter.LocalChildren.Add(component["InvertOperationalToggle"].GetDefiningText());
						// From here down, each field that exists is moved: it is copied to the
						// emitter and then removed from the weapon. OperationalToggle and
						// InvertOperationalToggle above are only copied.
						if (component.ExistsAtPath("FireDelay", true))
						{
							createdEmitter.LocalChildren.Add(component["FireDelay"].GetDefiningText());
							component.LocalChildren.Remove("FireDelay");
						}
						if (component.ExistsAtPath("DynamicDelayPredictor", true))
						{
							createdEmitter.LocalChildren.Add(component["DynamicDelayPredictor"].GetDefiningText());
							component.LocalChildren.Remove("DynamicDelayPredictor");
						}
						if (component.ExistsAtPath("AmmoUsage", true))
						{
							createdEmitter.LocalChildren.Add(component["AmmoUsage"].GetDefiningText());
							component.LocalChildren.Remove("AmmoUsage");
						}
						if (component.ExistsAtPath("AmmoStorage", true))
						{
							createdEmitter.LocalChildren.Add(component["AmmoStorage"].GetDefiningText());
							component.LocalChildren.Remove("AmmoStorage");
						}
						if (component.ExistsAtPath("AmmoUsed", true))
						{
							createdEmitter.LocalChildren.Add(component["AmmoUsed"].GetDefiningText());
							component.LocalChildren.Remove("AmmoUsed");
						}
						if (component.ExistsAtPath("MinAmmoUsed", true))
						{
							createdEmitter.LocalChildren.Add(component["MinAmmoUsed"].GetDefiningText());
							component.LocalChildren.Remove("MinAmmoUsed");
						}

						createdEmitter.Format(OTFormatters.HumanReadable);
					}
					break;

					case "ArcShield":
					{
						// Only applies when the shield drains ammo from another component and
						// AmmoDrainPerDamage is a plain field value.
						if (component.ExistsAtPath("DrainAmmoFrom", true) && component.FindAtPath("AmmoDrainPerDamage", true) is OTFieldNode)
						{
							string targetSection = s_ots.ReadFromPath<string>(component, "DrainAmmoFrom");
							int maxAmmo = s_ots.ReadFromPath<int>(components, $"{targetSection}/MaxAmmo");
							float ammoPerDamage = s_ots.ReadFromPath<float>(component, "AmmoDrainPerDamage");
							// Worked example: MaxAmmo 1000 and AmmoDrainPerDamage 0.5 give
							// ceil(2000) = 2000, then 2000 / 480 = 4.17, rounded up to 5, so the
							// result is "[5, 0]".
							float penResistance = (float)Math.Ceiling((int)Math.Ceiling(maxAmmo / ammoPerDamage) / 480f);

							if (component.LocalChildren.TryGetNode("DrainAmmoFrom", out var drainNode))
							{
								component.LocalChildren.Insert(component.LocalChildren.IndexOf(drainNode) + 1,
									$"PenetrationResistance = [{penResistance}, 0]\n\t\t\t");
							}
							else
							{
								// just shove it at the end
								component.LocalChildren.Insert(component.LocalChildren.Count,
									$"PenetrationResistance = [{penResistance}, 0]\n\t\t\t");
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Must run after DoPartComponentUpgrades1 has created every emitter. It renames each
		/// weapon's own Emitter to the OldEmitter those emitters inherit from, and adds "Emitter =
		/// &lt;Name&gt;Emitter".
		/// </summary>
		private static void DoPartComponentUpgrades2(OTGroupNode components)
		{
			foreach (IOTGroupedNode node in new List<IOTGroupedNode>(components.LocalChildren))
			{
				var component = node as OTGroupNode;
				if (component == null) continue;
				string type = s_ots.ReadFromPath<string>(component, "Type");

				if (type == "TurretWeapon" || type == "FixedWeapon")
				{
					Console.WriteLine("Upgrading weapon component (step 2)...");

					if (component.TryGetNode("Emitter", out var oldEmitter))
					{
						// Only non-field nodes are renamed, so an Emitter that is a plain value
						// keeps its name.
						if (!(oldEmitter is OTFieldNode)) oldEmitter.Name = "OldEmitter";
					}
					component.LocalChildren.Add($"Emitter = {component.Name}Emitter\n\t\t");
				}
			}
		}

		/// <summary>
		/// In every group component, a field whose value equals oldTriggerName is retargeted only
		/// when the field's name contains "Trigger" or "Toggle". For example, "OperationalToggle =
		/// Turret" becomes "OperationalToggle = TurretEmitter", while "GetTargetFrom = Turret" is
		/// left alone.
		/// </summary>
		private static void RewireTriggersAndToggles(OTGroupNode components, string oldTriggerName, string newTriggerName)
		{
			foreach (IOTGroupedNode child in new List<IOTGroupedNode>(components.LocalChildren))
			{
				var component = child as OTGroupNode;
				if (component == null) continue;

				foreach (IOTGroupedNode node in component.LocalChildren)
				{
					if (node is OTFieldNode field && field.Value == oldTriggerName)
					{
						if (node.Name.Contains("Trigger") || node.Name.Contains("Toggle"))
							field.Value = newTriggerName;
					}
				}
			}
		}

		/// <summary>
		/// Gives an undotted bullet ID the mod's author prefix, keeps the old ID in OtherIDs, saves
		/// the file, and then follows nested bullets. Because the duplicate check runs before the
		/// recursion, a bullet that spawns itself does not loop forever.
		/// </summary>
		private static void DoBulletUpgrade(OTGroupNode bulletNode)
		{
			if (IsVanillaFile(bulletNode)) return;
			if (!s_upgradedBullets.Add(bulletNode.PathWithFile)) return;
			Console.WriteLine($"Upgrading bullet '{bulletNode.FileRoot.FilePath}'...");

			string id = s_ots.ReadFromPath<string>(bulletNode, "ID");
			// Only IDs without a dot are prefixed. For example, "flak" becomes "someone.flak",
			// while "someone.flak" is left as it is.
			if (id.Split('.').Length < 2)
			{
				string newID = $"{s_authorID}.{id}";
				// When ID is not a local child, a placeholder is inserted first so that
				// WriteToPath has a local node to overwrite.
				if (!bulletNode.LocalChildren.Contains("ID"))
					bulletNode.LocalChildren.Insert(0, "ID = \"\"");
				s_ots.WriteToPath(bulletNode, "ID", newID);

				if (bulletNode.LocalChildren.Contains("OtherIDs"))
				{
					// An existing OtherIDs list is read, has the old ID appended and is written
					// back. Otherwise a new list holding only the old ID is inserted after ID.
					var list = s_ots.ReadFromPath<List<string>>(bulletNode, "OtherIDs");
					list.Add(id);
					s_ots.WriteToPath(bulletNode, "OtherIDs", list);
				}
				else
				{
					int insertIndex = bulletNode.LocalChildren.IndexOf(bulletNode.LocalChildren["ID"]) + 1;
					bulletNode.LocalChildren.Insert(insertIndex, $"OtherIDs = [\"{id}\"]\n");
				}
			}

			bulletNode.FileRoot.Save();
			// The recursion runs after saving, so any nested bullet file is handled and saved
			// separately.
			DoRecursiveBulletUpgrade(bulletNode);
		}

		/// <summary>
		/// Walks the whole subtree. Every parent node whose Type is "SpawnBullets" has its Bullet
		/// group upgraded.
		/// </summary>
		private static void DoRecursiveBulletUpgrade(IOTNode node)
		{
			if (node is OTParentNode parent)
			{
				if (parent.LocalChildren.TryGetNode("Type", out var typeNode))
				{
					if (s_ots.Read<string>(typeNode) == "SpawnBullets")
					{
						DoBulletUpgrade((OTGroupNode)node.FindAtPath("Bullet", true));
					}
				}

				foreach (IOTNode child in parent)
					DoRecursiveBulletUpgrade(child);
			}
		}

		/// <summary>
		/// True when the node's file lies under the working directory, which SubMain has made the
		/// game's installation folder.
		/// </summary>
		private static bool IsVanillaFile(OTGroupNode node)
		{
			return ((Halfling.IO.Path)node.FileRoot.FilePath).IsSubPathOf((Halfling.IO.AbsolutePath)Environment.CurrentDirectory);
		}
	}
}
