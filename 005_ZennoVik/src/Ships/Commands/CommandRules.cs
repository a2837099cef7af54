/*
 * Tunable data for ship commands, read reflectively through the serializer. CommandRules groups
 * the move, attack and part-target settings with a dim colour factor. Fields carrying PortableHash
 * are the ones marked for the portable hash. In the per-command classes only RadiusFactor and
 * SatisfiedDistance of MoveCommandRules carry it, while sprites, lines, colours, timings and
 * widget rules are serialized only.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Game.Overlays;

namespace ZennoVik.Ships.Commands {
	[ReflectiveSerializable(Explicit=true)]
	[ReflectivePortableHashable]
	internal class CommandRules {
		[Serial, PortableHash] public Color MicroCommandDimColorFactor;

		[Serial, PortableHash] public MoveCommandRules Move;
		[Serial, PortableHash] public AttackCommandRules Attack;
		[Serial, PortableHash] public PartTargetMicroCommandRules PartTarget;
	}

	[ReflectiveSerializable(Explicit=true)]
	[ReflectivePortableHashable]
	internal class MoveCommandRules {
		[Serial] public ISprite CircleSprite;
		[Serial, PortableHash] public float RadiusFactor;
		[Serial] public Time CircleDuration;
		[Serial] public float CircleGrowFactor;
		[Serial, PortableHash] public float SatisfiedDistance;
		[Serial] public CappedLine PathLine;
		[Serial] public Color GhostColor;
		[Serial] public Color GhostBlinkColor;
		[Serial] public float BlinkInterval;
		[Serial] public int BlinkCount;
		[Serial] public float FadeMinDistance;
		[Serial] public float FadeMaxDistance;
		[Serial] public Angle FadeMinAngle;
		[Serial] public Angle FadeMaxAngle;
		[Serial] public CommandWidgetRules MoverWidget;
		[Serial] public CommandWidgetRules RotatorWidget;
	}

	[ReflectiveSerializable(Explicit=true)]
	[ReflectivePortableHashable]
	internal class AttackCommandRules {
		[Serial] public ISprite CircleSprite;
		/// <summary>
		/// Time over which AttackCommand fades in and grows the circle around its target.
		/// </summary>
		[Serial] public Time CircleDuration;
		/// <summary>
		/// Starting scale of that circle, relative to the target's bounding radius plus one.
		/// </summary>
		[Serial] public float CircleShrinkFromFactor;
		[Serial] public ISprite RadiusSprite;
		[Serial] public CappedLine MovePathLine;
		[Serial] public CappedLine TargetPathLine;
		/// <summary>
		/// Colour multiplied into the coverage areas of weapons that would not reach the target.
		/// </summary>
		[Serial] public Color WeaponOutOfCoverageColorFactor;
		[Serial] public Time WeaponCoverageFadeInDuration;
		[Serial] public Color GhostColor;
		[Serial] public Color GhostBlinkColor;
		/// <summary>
		/// AttackCommand halves this to get each on and off phase of the ghost blink.
		/// </summary>
		[Serial] public float BlinkInterval;
		[Serial] public int BlinkCount;
		/// <summary>
		/// Distance and angle ranges over which the move path fades in; the stronger of the two
		/// fades wins.
		/// </summary>
		[Serial] public float FadeMinDistance;
		[Serial] public float FadeMaxDistance;
		[Serial] public Angle FadeMinAngle;
		[Serial] public Angle FadeMaxAngle;
		[Serial] public CommandWidgetRules MoverWidget;
		[Serial] public CommandWidgetRules RotatorWidget;
	}

	[ReflectiveSerializable(Explicit=true)]
	[ReflectivePortableHashable]
	internal class PartTargetMicroCommandRules {
		[Serial] public CappedLine TargetLine;
		[Serial] public NineSlice TargetNineSlice;
		[Serial] public Time TargetNineSliceShrinkDuration;
		[Serial] public float TargetNineSliceShrinkFromInflate;
		[Serial] public ISprite ReticleSprite;
	}
}
