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

	/// <summary>
	/// The game's way of reading its rules and saves: a GenericSerialReader over a file from its root, custom generic
	/// deserializers through a GenericSerializer, and files read from and written to compressed streams.
	/// </summary>
	public class GenericReaderTests
	{
		private const string RulesText = "Bullets\n[\n\t{ ID = shell; Speed = 3 }\n\t{ ID = bolt }\n]\nExtra { Count = 2 }\n";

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

			GenericSerialReader extra = new ObjectTextSerialReader(file, "", ots).GetReaderAtPath("Extra");
			Assert.True(extra.HasValueAt("Count"));
			Assert.Equal(2, extra.Read<int>("Count"));
			Assert.Equal(5, extra.ReadOptional("Missing", 5));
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
