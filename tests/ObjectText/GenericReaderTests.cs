using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Xunit;

namespace Halfling.Tests.ObjectText
{
	[ReflectiveSerializable(Explicit = true)]
	public class GenericTestBullet
	{
		[Serial]
		public string ID;

		[Serial(Optional = true)]
		public float Speed = 1;
	}

	[ReflectiveSerializable(Explicit = true)]
	public class GenericTestRules
	{
		[Serial]
		public GenericTestBullet[] Bullets;

		[Serial(Optional = true)]
		public int Version;

		[Serial(Optional = true)]
		public SerialTestSide Side;

		public void Deserialize(GenericSerialReader reader)
		{
			reader.ReflectiveRead(this);
		}
	}

	/// <summary>
	/// A custom deserializer as the game registers them: it reads its own type with the older flag name that skips
	/// the custom deserializers (itself), and records what it read.
	/// </summary>
	internal class GenericTestBulletDeserializer : IGenericDeserializer
	{
		public readonly Dictionary<string, GenericTestBullet> ByID = new Dictionary<string, GenericTestBullet>();

		public bool CanRead(Type type)
		{
			return type == typeof(GenericTestBullet);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			var bullet = reader.Read<GenericTestBullet>(ReadFlags.SkipOtherDeserializers, progressTracker);
			ByID.Add(bullet.ID, bullet);
			return bullet;
		}
	}

	/// <summary>A saved object as the game writes them: it writes itself and is read back by its reader constructor.</summary>
	public class GenericTestCrewman : IGenericSerializable
	{
		public readonly string Name;
		public readonly int Health;

		public GenericTestCrewman(string name, int health)
		{
			Name = name;
			Health = health;
		}

		public GenericTestCrewman(GenericSerialReader reader)
		{
			Name = reader.Read<string>("Name");
			Health = reader.ReadOptional("Health", 100);
		}

		public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.Write("Name", Name);
			if (Health != 100)
				writer.Write("Health", Health);
		}
	}

	public class GenericTestCrew : IGenericSerializable
	{
		public readonly List<GenericTestCrewman> Members = new List<GenericTestCrewman>();

		public GenericTestCrew()
		{
		}

		public GenericTestCrew(GenericSerialReader reader)
		{
			Members.AddRange(reader.Read<GenericTestCrewman[]>("Members"));
		}

		public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer = writer.GetWriterWithCustomSerializers(new GenericTestCrewmanIDSerializer());
			writer.GetWriterAtPath("Info").Write("Count", Members.Count);
			writer.Write("Members", Members.ToArray());
		}
	}

	/// <summary>
	/// Writes each crewman with an ID next to its own fields, the way the game's save serializers do
	/// (WriteFlags.ForceInline writes the object itself without running this serializer again).
	/// </summary>
	internal class GenericTestCrewmanIDSerializer : IGenericSerializer
	{
		private int _nextID;

		public bool CanWrite(Type type)
		{
			return type == typeof(GenericTestCrewman);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			writer.Write("UniqueID", _nextID++);
			writer.Write(obj, WriteFlags.ForceInline, progressTracker);
		}
	}

	/// <summary>
	/// The game's way of reading its rules and saves: a GenericSerialReader over a file from its root, custom generic
	/// deserializers through a GenericSerializer, and files read from and written to compressed streams.
	/// </summary>
	public class GenericReaderTests
	{
		private const string RulesText = "Bullets\n[\n\t{ ID = shell; Speed = 3 }\n\t{ ID = bolt }\n]\nSide = Back\nExtra { Count = 2 }\n";

		[Fact]
		public void RulesReadThroughGenericReaderAndCustomDeserializer()
		{
			OTFile file = OTFile.FromText(RulesText);
			var bulletDeserializer = new GenericTestBulletDeserializer();
			var genericSerializer = new GenericSerializer();
			genericSerializer.RegisterCustomDeserializer(bulletDeserializer);
			var ots = new ObjectTextSerializer(new ObjectTextSerializer(true), genericSerializer);

			var rules = new GenericTestRules();
			rules.Deserialize(new ObjectTextSerialReader(file, "", ots));

			Assert.Equal(2, rules.Bullets.Length);
			Assert.Equal(3f, rules.Bullets[0].Speed);
			Assert.Equal(1f, rules.Bullets[1].Speed);
			Assert.Same(rules.Bullets[1], bulletDeserializer.ByID["bolt"]);
			// The generic serializer's own defaults don't take over what the ObjectText serializer reads by name.
			Assert.Equal(SerialTestSide.Back, rules.Side);

			GenericSerialReader extra = new ObjectTextSerialReader(file, "", ots).GetReaderAtPath("Extra");
			Assert.True(extra.HasValueAt("Count"));
			Assert.Equal(2, extra.Read<int>("Count"));
			Assert.Equal(5, extra.ReadOptional("Missing", 5));
		}

		[Fact]
		public void SavedObjectsWriteThemselvesAndReadBackByReaderConstructors()
		{
			var ots = new ObjectTextSerializer(true);
			var crew = new GenericTestCrew();
			crew.Members.Add(new GenericTestCrewman("Ann", 100));
			crew.Members.Add(new GenericTestCrewman("Bob", 40));
			var file = new OTFile();
			ots.Write(file, "Crew", crew);

			Assert.Equal(2, ots.Read<int>(file, "Crew/Info/Count"));
			Assert.Equal(1, ots.Read<int>(file, "Crew/Members/1/UniqueID"));
			Assert.False(file.ExistsAtPath("Crew/Members/0/Health"));

			GenericTestCrew read = ots.Read<GenericTestCrew>(file, "Crew");
			Assert.Equal(new[] { "Ann", "Bob" }, read.Members.ConvertAll(m => m.Name));
			Assert.Equal(100, read.Members[0].Health);
			Assert.Equal(40, read.Members[1].Health);
		}

		[Fact]
		public void FileRoundTripsThroughCompressedStream()
		{
			var ots = new ObjectTextSerializer(true);
			var file = new OTFile();
			ots.Write(file, "Version", 6);
			ots.Write(file, "Rules", new GenericTestRules { Bullets = new[] { new GenericTestBullet { ID = "a", Speed = 2 } } });

			var bytes = new MemoryStream();
			using (var gzip = new GZipStream(bytes, CompressionMode.Compress, leaveOpen: true))
			using (var writer = new StreamWriter(gzip))
				file.WriteTo(writer);

			bytes.Position = 0;
			OTFile read;
			using (var gzip = new GZipStream(bytes, CompressionMode.Decompress))
				read = new OTFile(gzip);

			Assert.True(read.Contains("Version"));
			Assert.Equal(6, ots.Read<int>(read, "Version"));
			GenericTestRules rules = ots.Read<GenericTestRules>(read["Rules"]);
			Assert.Equal("a", rules.Bullets[0].ID);
			Assert.Equal(2f, rules.Bullets[0].Speed);
		}
	}
}
