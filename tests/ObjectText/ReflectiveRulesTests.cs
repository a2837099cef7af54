/*
 * Tests the reflective rules system with small classes built like the game's rules. These cover
 * required and optional members, default values, aliases, derived types chosen by a Type field, a
 * null type name, enums, shared objects and a custom dictionary deserializer. Each test parses
 * text with OTFile.FromText and reads it through one static ObjectTextSerializer. Write tests put
 * an object into a new OTFile and read single values back by path. ReadRules wraps the member
 * lines in a Rules group, so tests only give the body.
 */
using System;
using System.Collections.Generic;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Xunit;

namespace Halfling.Tests.ObjectText
{
	// Rules classes written the way the game's are: [ReflectiveSerializable] and [Serial]/[SerialOptional].

	[ReflectiveSerializable(Explicit = true)]
	public class SerialTestRules : IAfterReflectiveDeserialize
	{
		/// <summary>
		/// Not optional: text without ID makes the read throw DeserializeException.
		/// </summary>
		[Serial]
		public string ID;

		/// <summary>
		/// A missing MaxHealth reads as DefaultValue 7, not the initializer 1.
		/// </summary>
		[Serial(Optional = true, DefaultValue = 7)]
		public int MaxHealth = 1;

		/// <summary>
		/// No DefaultValue, so a missing Mass keeps its initializer 2.5.
		/// </summary>
		[SerialOptional]
		public float Mass = 2.5f;

		/// <summary>
		/// Read from Name or else Title; writes use Name. It is not marked optional.
		/// </summary>
		[Serial(Alias = "Name", AlternateAliases = new[] { "Title" })]
		public string DisplayName;

		/// <summary>
		/// The field type is abstract; the concrete class is picked by the Type key inside the
		/// Weapon group.
		/// </summary>
		[Serial(Optional = true)]
		public SerialTestWeapon Weapon;

		[Serial(Optional = true)]
		public SerialTestCommand Command;

		/// <summary>
		/// Has no [Serial], so the text never sets it and writes leave it out.
		/// </summary>
		public int NotRead = 3;

		/// <summary>
		/// Not serialized; only the after-deserialize hook sets it, so tests can see that the hook
		/// ran.
		/// </summary>
		public bool AfterDeserializeCalled;

		/// <summary>
		/// The serializer calls this after the reflective read; the test checks the flag once Read
		/// returns.
		/// </summary>
		public void AfterReflectiveDeserialize()
		{
			AfterDeserializeCalled = true;
		}
	}

	/// <summary>
	/// Type is the key that names the derived class. The empty ValueFieldName keeps the derived
	/// members in the same group next to Type, not under a separate key.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[SerialBaseType(Explicit = true, TypeFieldName = "Type", ValueFieldName = "")]
	public abstract class SerialTestWeapon
	{
		[Serial]
		public float Range;
	}

	/// <summary>
	/// Chosen by Type = Cannon; a name with no match, such as Catapult, throws
	/// DeserializeException.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "Cannon")]
	public class SerialTestCannon : SerialTestWeapon
	{
		[Serial(Optional = true)]
		public int Barrels = 1;
	}

	/// <summary>
	/// Has no members of its own, so only the inherited Range is read and written.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "Laser")]
	public class SerialTestLaser : SerialTestWeapon
	{
	}

	/// <summary>
	/// Type = None reads as null, and writing null gives a group whose Type is None.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[SerialBaseType(Explicit = true, TypeFieldName = "Type", ValueFieldName = "", AllowNull = true, NullTypeName = "None")]
	public abstract class SerialTestCommand
	{
	}

	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "Move")]
	public class SerialTestMoveCommand : SerialTestCommand
	{
		[Serial]
		public int X;
	}

	public enum SerialTestSide
	{
		Front,
		Back
	}

	/// <summary>
	/// Read from a list of names combined with OR; a value with one flag set is written as that
	/// single bare name.
	/// </summary>
	[Flags]
	public enum SerialTestDirections
	{
		None = 0,
		Left = 1,
		Right = 2
	}

	[ReflectiveSerializable(Explicit = true)]
	public class SerialTestMount
	{
		[Serial]
		public SerialTestSide Side;

		[Serial(Optional = true)]
		public SerialTestDirections Allowed;
	}

	/// <summary>
	/// Each node reads into one kept object, so later reads of the same node, directly or through a
	/// reference, return that instance.
	/// </summary>
	[ReflectiveSerializable(Explicit = true), DeserializeOnceAndSave]
	public class SerialTestGenerator
	{
		[Serial]
		public string Name;
	}

	[ReflectiveSerializable(Explicit = true)]
	public class SerialTestGeneratorUser
	{
		/// <summary>
		/// The test points both fields at the same node, so they end up as one object.
		/// </summary>
		[Serial]
		public SerialTestGenerator First;

		[Serial]
		public SerialTestGenerator Second;
	}

	[ReflectiveSerializable(Explicit = true)]
	public class SerialTestComponent
	{
		/// <summary>
		/// Has no [Serial]; SerialTestComponentsDeserializer sets it from the entry's name.
		/// </summary>
		public string ID;

		[Serial(Optional = true)]
		public int Size;
	}

	[ReflectiveSerializable(Explicit = true)]
	public class SerialTestPart
	{
		/// <summary>
		/// The test expects the default deserializer below to read this, ahead of the general
		/// reading of string-keyed dictionaries.
		/// </summary>
		[Serial]
		public Dictionary<string, SerialTestComponent> Components;
	}

	/// <summary>
	/// A default deserializer as the game declares them for its dictionaries of rules: each entry takes its name as ID.
	/// </summary>
	[DefaultSerializer]
	internal class SerialTestComponentsDeserializer : IObjectTextDeserializer
	{
		/// <summary>
		/// Claims only this exact dictionary type and leaves other string dictionaries to other
		/// readers.
		/// </summary>
		public bool CanRead(Type type)
		{
			return type == typeof(Dictionary<string, SerialTestComponent>);
		}

		/// <summary>
		/// Reads each child of the group as a component, then sets its ID from the child's name. A
		/// duplicate name makes Dictionary.Add throw, and a node that is not a group fails the
		/// cast.
		/// </summary>
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			var result = new Dictionary<string, SerialTestComponent>();
			foreach (IOTNode child in (OTGroupNode)node)
			{
				var component = s.Read<SerialTestComponent>(child);
				component.ID = child.Name;
				result.Add(component.ID, component);
			}
			return result;
		}
	}

	/// <summary>
	/// The reflective rules that the game's rules classes rest on: [Serial] Optional, DefaultValue, Alias and
	/// AlternateAliases, [SerialOptional], explicit types, derived types by name with the value inline, the null type
	/// name, and IAfterReflectiveDeserialize.
	/// </summary>
	public class ReflectiveRulesTests
	{
		private static readonly ObjectTextSerializer s_ots = new ObjectTextSerializer(true);

		/// <summary>
		/// Newlines around the member lines let them span several lines; the read takes a root and
		/// a path rather than a node.
		/// </summary>
		private static SerialTestRules ReadRules(string text)
		{
			OTFile file = OTFile.FromText("Rules\n{\n" + text + "\n}\n");
			return s_ots.Read<SerialTestRules>(file, "Rules");
		}

		[Fact]
		public void ReadsSerialMembersWithOptionalsDefaultsAndAliases()
		{
			// Title is the alternate alias; MaxHealth and Mass are absent to test their defaults;
			// NotRead = 9 must be ignored.
			SerialTestRules rules = ReadRules("ID = \"ship\"\nTitle = \"Frigate\"\nNotRead = 9\nWeapon { Type = Cannon; Range = 40; Barrels = 2 }");

			Assert.Equal("ship", rules.ID);
			Assert.Equal("Frigate", rules.DisplayName);
			Assert.Equal(7, rules.MaxHealth);
			Assert.Equal(2.5f, rules.Mass);
			Assert.Equal(3, rules.NotRead);
			SerialTestCannon cannon = Assert.IsType<SerialTestCannon>(rules.Weapon);
			Assert.Equal(40f, cannon.Range);
			Assert.Equal(2, cannon.Barrels);
			Assert.True(rules.AfterDeserializeCalled);
		}

		[Fact]
		public void MissingNonOptionalMemberIsAnError()
		{
			// ID is absent, so the read fails even though other members are present.
			Assert.Throws<DeserializeException>(() => ReadRules("Name = \"x\"\nMass = 3"));
		}

		[Fact]
		public void UnknownDerivedTypeNameIsAnError()
		{
			// Catapult matches no derived type.
			Assert.Throws<DeserializeException>(() => ReadRules("ID = a\nName = b\nWeapon { Type = Catapult; Range = 1 }"));
		}

		[Fact]
		public void NullTypeNameReadsAndWritesNull()
		{
			SerialTestRules rules = ReadRules("ID = a\nName = b\nCommand { Type = None }");
			Assert.Null(rules.Command);

			var file = new OTFile();
			// Writing a null Command still makes a Command group with Type None.
			s_ots.Write(file, "Rules", new SerialTestRules { ID = "a", DisplayName = "b", Command = null });
			Assert.Equal("None", s_ots.Read<string>(file, "Rules/Command/Type"));
		}

		[Fact]
		public void EnumsAreReadAndWrittenByName()
		{
			// Left | Right comes from a list of two names and equals 3.
			OTFile file = OTFile.FromText("Mount { Side = Back; Allowed = [Left, Right] }");
			SerialTestMount mount = s_ots.Read<SerialTestMount>(file, "Mount");
			Assert.Equal(SerialTestSide.Back, mount.Side);
			Assert.Equal(SerialTestDirections.Left | SerialTestDirections.Right, mount.Allowed);

			var written = new OTFile();
			s_ots.Write(written, "Mount", new SerialTestMount { Side = SerialTestSide.Front, Allowed = SerialTestDirections.Right });
			Assert.Equal("Front", s_ots.Read<string>(written, "Mount/Side"));
			Assert.Equal("Right", s_ots.Read<string>(written, "Mount/Allowed"));
		}

		[Fact]
		public void DeserializeOnceAndSaveGivesOneObjectPerNode()
		{
			// &../Gen goes up from User to its parent and then to Gen, so both members reference
			// one node.
			OTFile file = OTFile.FromText("Gen { Name = g }\nUser { First = &../Gen; Second = &../Gen }\n");
			SerialTestGeneratorUser user = s_ots.Read<SerialTestGeneratorUser>(file, "User");
			Assert.Equal("g", user.First.Name);
			Assert.Same(user.First, user.Second);
			// A direct read of Gen afterwards also returns the stored instance.
			Assert.Same(user.First, s_ots.Read<SerialTestGenerator>(file, "Gen"));
		}

		[Fact]
		public void DefaultDeserializerGoesBeforeTheCatchAllStringDictionary()
		{
			// Gun has no ID in the text; it can only come from the entry name.
			OTFile file = OTFile.FromText("Part { Components { Gun { Size = 2 } } }");
			SerialTestPart part = s_ots.Read<SerialTestPart>(file, "Part");
			Assert.Equal("Gun", part.Components["Gun"].ID);
			Assert.Equal(2, part.Components["Gun"].Size);
		}

		[Fact]
		public void WrittenRulesReadBackWithDerivedTypeInline()
		{
			var written = new SerialTestRules
			{
				ID = "s",
				DisplayName = "Sloop",
				MaxHealth = 12,
				Weapon = new SerialTestLaser { Range = 5 },
				Command = new SerialTestMoveCommand { X = 4 }
			};
			var file = new OTFile();
			s_ots.Write(file, "Rules", written);

			// The derived class's name is written as Type inside the Weapon group.
			Assert.Equal("Laser", s_ots.Read<string>(file, "Rules/Weapon/Type"));
			// Written under the alias Name, not DisplayName.
			Assert.Equal("Sloop", s_ots.Read<string>(file, "Rules/Name"));
			Assert.False(file.ExistsAtPath("Rules/NotRead"));

			SerialTestRules read = s_ots.Read<SerialTestRules>(file, "Rules");
			// 12 was written out, so the DefaultValue 7 does not apply when reading back.
			Assert.Equal(12, read.MaxHealth);
			Assert.Equal(5f, Assert.IsType<SerialTestLaser>(read.Weapon).Range);
			Assert.Equal(4, Assert.IsType<SerialTestMoveCommand>(read.Command).X);
		}
	}
}
