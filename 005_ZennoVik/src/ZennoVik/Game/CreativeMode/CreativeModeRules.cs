/*
 * Holds creative-mode settings read through reflective serialization: starting money and an array
 * of named asteroid generators, each carrying an editor icon.
 */
using Halfling.Graphics;
using Halfling.Serialization;
using ZennoVik.Doodads;

namespace ZennoVik.Game.CreativeMode
{
	[ReflectiveSerializable(Explicit = true)]
	internal class CreativeModeRules
	{
		[Serial] public int StartingMoney;
		[Serial] public AsteroidGeneratorRules[] AsteroidGenerators;
	}

	[ReflectiveSerializable(Explicit = true)]
	internal class AsteroidGeneratorRules
	{
		[Serial] public string Name;
		[Serial] public ISprite EditorIcon;
		[Serial] public AsteroidGenerator Generator;
	}
}
