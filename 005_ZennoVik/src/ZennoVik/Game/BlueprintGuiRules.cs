/*
 * Holds the assets and settings used by a blueprint editing interface, such as icons, sounds,
 * colors, a cursor and error-flash timing, as public fields marked for serialization so their
 * values come from data rather than code.
 */
namespace ZennoVik.Game {
    using Halfling;
    using Halfling.Audio;
    using Halfling.Graphics;
    using Halfling.Serialization;
    using Halfling.Timing;
    using Halfling.Windows;

    //--------------------------

	[ReflectiveSerializable(Explicit = true)]
	internal class BlueprintGuiRules {
		[Serial]
		public ISprite ToolIcon;

		[Serial]
		public ISoundEffect ErrorSound;

		/// <summary>
		/// Paired with ErrorFlashInterval; this class does no range checking, so zero or negative
		/// counts are stored unchanged.
		/// </summary>
		[Serial]
		public int ErrorFlashCount;

		[Serial]
		public Time ErrorFlashInterval;

		[Serial]
		public Color AutoDoorValidColor;

		[Serial]
		public Color AutoDoorInvalidColor;

		[Serial]
		public Color AutoDoorInvalidCursorColor;

        [Serial]
        public ISprite RemovePartSprite;

        [Serial]
        public ISprite GrabPartSprite;

		/// <summary>
		/// Remove and grab each have their own color and line color.
		/// </summary>
		[Serial]
		public Color RemovePartColor;

        [Serial]
        public Color RemovePartLineColor;

        [Serial]
        public Color GrabPartColor;

        [Serial]
        public Color GrabPartLineColor;

        [Serial]
        public Cursor GrabPartCursor;

		[Serial]
		public ISprite ProhibitedZoneSprite;

        [Serial]
        public ISprite TrashcanSprite;

        [Serial]
        public ISoundEffect ConstructSound;
	}

}
