/*
 * Holds the tuning values for move and attack commands as plain fields that the Halfling
 * reflective serializer fills in. CommandRules groups one set for each command kind. Both kinds
 * share the avoidance factors and the optional issue sound from BaseCommandRules, and the attack
 * set nests the rules for picking a target. These types hold no logic, so each field's meaning
 * comes from the code that reads it.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;

using ZennoVik.Game.Overlays;

namespace ZennoVik.Ships.Commands
{
    [ReflectiveSerializable(Explicit = true)]
    class CommandRules
    {
        /// <summary>
        /// Both sets are required when loading; only the issue sound fields in this file are marked
        /// optional.
        /// </summary>
        [Serial]
        public MoveCommandRules Move;
        [Serial]
        public AttackCommandRules Attack;
    }

    [ReflectiveSerializable(Explicit = true)]
    class BaseCommandRules
    {
        /// <summary>
        /// Optional, so it may stay null after loading, and any code that plays it has to allow for
        /// that.
        /// </summary>
        [Serial(Optional = true)]
        public Halfling.Audio.ISoundEffect IssueSound;

        [Serial]
        public float AvoidRadiusFactor;
        [Serial]
        public float AvoidInsignificantMassFactor;
    }

    [ReflectiveSerializable(Explicit = true)]
    class MoveCommandRules : BaseCommandRules
    {
        [Serial]
        public float SeparationRadiusFactor;
        [Serial]
        public float SatisfiedDistanceAsRadiusFraction;
        [Serial]
        public float RightClickAdjustPixelThreshold;

        [Serial]
        public CircleRenderer Circle;
        [Serial]
        public Time CircleDuration;
        [Serial]
        public float CircleGrowFactor;

        [Serial]
        public CappedLine PathLine;

        [Serial]
        public Color GhostColor;
        [Serial]
        public Color GhostBlinkColor;
        [Serial]
        public float BlinkInterval;
        [Serial]
        public int BlinkCount;
        /// <summary>
        /// Each min and max pair is taken as loaded, and nothing in this class checks that min
        /// stays below max.
        /// </summary>
        [Serial]
        public float FadeMinDistance;
        [Serial]
        public float FadeMaxDistance;
        [Serial]
        public Angle FadeMinAngle;
        [Serial]
        public Angle FadeMaxAngle;

        [Serial]
        public CommandWidgetRules MoverWidget;
        [Serial]
        public CommandWidgetRules RotatorWidget;
    }

    [ReflectiveSerializable(Explicit = true)]
    class AttackCommandRules : BaseCommandRules
    {
        /// <summary>
        /// The ghost, blink, fade and widget fields below repeat those of MoveCommandRules instead
        /// of living in the shared base, so a change to one set must be mirrored in the other.
        /// </summary>
        [Serial]
        public float RightClickAdjustPixelThreshold;
        [Serial]
        public float DontMatchVelocityRadiusFactor;

        [Serial]
        public CircleRenderer Circle;
        [Serial]
        public Time CircleDuration;
        [Serial]
        public float CircleShrinkFromFactor;

        [Serial]
        public CircleRenderer RadiusCircle;

        [Serial]
        public CappedLine MovePathLine;

        [Serial]
        public CappedLine TargetPathLine;

        [Serial]
        public Color WeaponOutOfCoverageColorFactor;
        [Serial]
        public Time WeaponCoverageFadeInDuration;

        [Serial]
        public Halfling.Graphics.Color GhostColor;
        [Serial]
        public Halfling.Graphics.Color GhostBlinkColor;
        [Serial]
        public float BlinkInterval;
        [Serial]
        public int BlinkCount;
        [Serial]
        public float FadeMinDistance;
        [Serial]
        public float FadeMaxDistance;
        [Serial]
        public Angle FadeMinAngle;
        [Serial]
        public Angle FadeMaxAngle;

        [Serial]
        public CommandWidgetRules MoverWidget;
        [Serial]
        public CommandWidgetRules RotatorWidget;

        /// <summary>
        /// Rules for the target-picking sub-step, loaded as part of the attack rules.
        /// </summary>
        [Serial]
        public TargetSubCommandRules TargetSubCommand;
    }

    [ReflectiveSerializable(Explicit = true)]
    class TargetSubCommandRules
    {
        /// <summary>
        /// Kept apart from the attack's own issue sound in the base class, and optional in the same
        /// way.
        /// </summary>
        [Serial(Optional = true)]
        public Halfling.Audio.ISoundEffect IssueSound;

        [Serial]
        public NineSlice TentativeTargetNineSlice;

        [Serial]
        public CappedLine TargetLine;

        [Serial]
        public NineSlice TargetNineSlice;
        [Serial]
        public Time TargetNineSliceShrinkDuration;
        [Serial]
        public float TargetNineSliceShrinkFromInflate;

        [Serial]
        public Halfling.Graphics.ISprite ReticleSprite;
    }
}
