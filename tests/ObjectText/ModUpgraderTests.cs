/*
 * Builds a game folder and a mod folder under a fresh temp directory, makes the game folder
 * current, and runs the upgrader's Main by reflection with the mod path, capturing everything it
 * prints. The constructor writes the files and records the previous current directory; Dispose
 * restores it and deletes the tree. The current directory belongs to the whole process, which is
 * why the class is in the "CurrentDirectory" collection: xUnit runs tests in one collection one at
 * a time. Checks then read the copy written beside the mod as MyMod_upgraded.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Halfling.Tests.ObjectText
{
	/// <summary>
	/// The mod upgrader's job, run through its Main as `mono CosmoteerModUpgrader.exe &lt;mod folder&gt;` runs it, in a
	/// folder that holds Cosmoteer.exe and Data/rules.txt.
	/// </summary>
	[Collection("CurrentDirectory")]
	public class ModUpgraderTests : IDisposable
	{
		private readonly string _root;
		private readonly string _game;
		private readonly string _mod;
		private readonly string _oldCwd;

		public ModUpgraderTests()
		{
			// The "N" format gives 32 hex digits with no hyphens, so each instance gets its own
			// folder.
			_root = Path.Combine(Path.GetTempPath(), "ot-upgrader-" + Guid.NewGuid().ToString("N"));
			_game = Path.Combine(_root, "game");
			_mod = Path.Combine(_root, "mods", "MyMod");
			_oldCwd = Environment.CurrentDirectory;

			Write(_game, "Cosmoteer.exe", "not a real exe");
			Write(_game, "Data/rules.txt", "Ships\n[\n]\n");
			Write(_game, "Data/ships/terran/base_part.txt", "Part\n{\n\tHealth = 100\n}\n");
			// This game file uses the old PenetrationResistance form, and the first test checks
			// that it stays untouched.
			Write(_game, "Data/ships/terran/vanilla.txt", "Part\n{\n\tPenetrationResistance = 2\n\tComponents {}\n}\n");

			// Paths starting with "<./" point into the game folder, and the rest are relative to
			// the mod. The mod ID's "author" prefix reappears in the upgraded bullet ID
			// "author.bolt".
			Write(_mod, "mod.txt",
				"ID = \"author.mymod\"\nActions\n[\n\t{\n\t\tAction = AddMany\n\t\tAddTo = \"<./Data/ships/terran/terran.txt>/Terran/Parts\"\n" +
				"\t\tManyToAdd\n\t\t[\n\t\t\t&<parts/gun.txt>/Part\n\t\t\t&<./Data/ships/terran/vanilla.txt>/Part\n\t\t]\n\t}\n" +
				"\t{\n\t\tAction = Add\n\t\tAddTo = \"<./Data/rules.txt>/Ships\"\n\t\tToAdd = &<ships/ship.txt>/Ship\n\t}\n]\n");
			// Old-style fields the upgrade must rewrite: a PenetrationResistance group with Min,
			// SpawnLoc and the emitter inside Gun, a toggle naming Gun, and an unprefixed bullet
			// ID.
			Write(_mod, "parts/gun.txt",
				"Part : <./Data/ships/terran/base_part.txt>/Part\n{\n\tTypeCategories = [weapon, reactor]\n" +
				"\tPenetrationResistance\n\t{\n\t\tMin = 1\n\t}\n\tUsePerTilePenetrationResistance = true\n" +
				"\tComponents\n\t{\n\t\tGun\n\t\t{\n\t\t\tType = FixedWeapon\n\t\t\tEmitter\n\t\t\t{\n\t\t\t\tType = Bullet\n" +
				"\t\t\t\tBullet\n\t\t\t\t{\n\t\t\t\t\tID = bolt\n\t\t\t\t}\n\t\t\t}\n\t\t\tSpawnLoc = [0, 1]\n\t\t\tFireDelay = 0.5\n\t\t}\n" +
				"\t\tShield\n\t\t{\n\t\t\tType = ArcShield\n\t\t\tDrainAmmoFrom = Battery\n\t\t\tAmmoDrainPerDamage = 2\n\t\t}\n" +
				"\t\tBattery\n\t\t{\n\t\t\tType = AmmoStorage\n\t\t\tMaxAmmo = (480 * 2)\n\t\t}\n" +
				"\t\tSwitch\n\t\t{\n\t\t\tType = UIToggle\n\t\t\tOperationalToggle = Gun\n\t\t}\n\t}\n}\n");
			Write(_mod, "ships/ship.txt", "Ship\n{\n\tParts = [&<../parts/gun.txt>/Part]\n}\n");
		}

		public void Dispose()
		{
			// Restored before deleting, because the tests make a folder inside _root current.
			Environment.CurrentDirectory = _oldCwd;
			Directory.Delete(_root, true);
		}

		private static void Write(string dir, string name, string text)
		{
			string path = Path.Combine(dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		/// <summary>
		/// The upgrader is referenced by the test project; failing that, it is taken from its build output.
		/// </summary>
		private static Assembly LoadUpgrader()
		{
			try
			{
				return Assembly.Load("CosmoteerModUpgrader");
			}
			catch (FileNotFoundException)
			{
				// Walks from the base directory up through each parent and takes the first
				// build/.../bin/Debug executable found. If none is found, the original
				// FileNotFoundException is rethrown.
				for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
				{
					string exe = Path.Combine(dir.FullName, "build", "CosmoteerModUpgrader", "bin", "Debug", "CosmoteerModUpgrader.exe");
					if (File.Exists(exe))
						return Assembly.LoadFrom(exe);
				}
				throw;
			}
		}

		private static string RunUpgrader(params string[] args)
		{
			Assembly upgrader = LoadUpgrader();
			// Passing true makes a missing Program type throw. Main is found whether it is public
			// or not.
			MethodInfo main = upgrader.GetType("CosmoteerModUpgrader.Program", true)
				.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

			// Both writers go to one StringWriter, so messages and errors end up in a single
			// string in the order they were printed.
			TextWriter oldOut = Console.Out, oldErr = Console.Error;
			var output = new StringWriter();
			Console.SetOut(output);
			Console.SetError(output);
			try
			{
				// Main's single string[] parameter is passed as one element of the argument array.
				main.Invoke(null, new object[] { args });
			}
			catch (TargetInvocationException e) when (e.InnerException is InvalidOperationException && output.ToString().EndsWith("Press any key to exit..."))
			{
				// Main waits for a key at the very end; with no console to read from, ReadKey throws.
			}
			finally
			{
				Console.SetOut(oldOut);
				Console.SetError(oldErr);
			}
			return output.ToString();
		}

		[Fact]
		public void UpgradesACopyOfTheModAndLeavesTheOriginal()
		{
			string originalGun = File.ReadAllText(Path.Combine(_mod, "parts/gun.txt"));
			Environment.CurrentDirectory = _game;

			string output = RunUpgrader(_mod);

			// The captured output is the failure message, so a failed run shows what the upgrader
			// printed.
			Assert.True(output.Contains("Mod upgrade finished!"), output);
			Assert.Equal(originalGun, File.ReadAllText(Path.Combine(_mod, "parts/gun.txt")));

			string gun = File.ReadAllText(Path.Combine(_root, "mods", "MyMod_upgraded", "parts/gun.txt"));
			// Each check names one rewrite. The penetration group becomes Initial and Continuing
			// lists, bounty_objective is appended, the emitter moves to GunEmitter inheriting
			// Gun/OldEmitter, SpawnLoc becomes Location, toggles target GunEmitter, and the bullet
			// ID gets a prefix with the old ID kept in OtherIDs.
			Assert.Contains("InitialPenetrationResistance = [{", gun);
			Assert.Contains("ContinuingPenetrationResistance = &InitialPenetrationResistance", gun);
			Assert.Contains("TypeCategories = [weapon, reactor, bounty_objective]", gun);
			Assert.Contains("GunEmitter : Gun/OldEmitter", gun);
			Assert.Contains("Type = BulletEmitter", gun);
			Assert.Contains("Location = [0, 1]", gun);
			Assert.Contains("Emitter = GunEmitter", gun);
			Assert.Contains("OperationalToggle = GunEmitter", gun);
			Assert.Contains("ID = author.bolt", gun);
			Assert.Contains("OtherIDs = [\"bolt\"]", gun);
			Assert.Contains("PenetrationResistance = [1, 0]", gun);
			Assert.DoesNotContain("SpawnLoc", gun);

			// The vanilla part is not touched.
			Assert.Contains("\tPenetrationResistance = 2", File.ReadAllText(Path.Combine(_game, "Data/ships/terran/vanilla.txt")));
		}

		[Fact]
		public void AModPathEndingInASeparatorIsUpgradedBesideTheMod()
		{
			Environment.CurrentDirectory = _game;

			// A trailing separator must not change where the copy goes: it still lands in
			// mods/MyMod_upgraded.
			string output = RunUpgrader(_mod + Path.DirectorySeparatorChar);

			Assert.True(output.Contains("Mod upgrade finished!"), output);
			Assert.True(File.Exists(Path.Combine(_root, "mods", "MyMod_upgraded", "mod.txt")));
		}

		[Fact]
		public void AFolderWithoutModTxtOrAMissingFolderGivesItsMessage()
		{
			Environment.CurrentDirectory = _game;
			Directory.CreateDirectory(Path.Combine(_root, "empty"));

			Assert.Contains("That directory does not contain a mod.txt file.", RunUpgrader(Path.Combine(_root, "empty")));
			Assert.Contains("That directory does not exist!", RunUpgrader(Path.Combine(_root, "nowhere")));
			// A rejected folder gets no _upgraded copy.
			Assert.False(Directory.Exists(Path.Combine(_root, "empty_upgraded")));
		}
	}
}
