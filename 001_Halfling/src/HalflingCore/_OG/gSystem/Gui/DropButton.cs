/*
 * A drop button whose dropped target is a plain Control, together with the serializable settings
 * used to build drop buttons. The settings hold the button's own settings, the size of the dropped
 * part, and a sprite for each input state (none, over, down, disabled) in both a Show and a Hide
 * variant. A shared Default instance is built lazily on first read. ListDropper and ColorDropper
 * pass that Default through their parameterless constructors.
 */
using Halfling.Geometry;
using Halfling.Graphics;

using Halfling.Serialization;


namespace Halfling.Gui
{
    public class DropButton : DropButton<Control>
    {
        [ReflectiveSerializable(Explicit = true)]
        [DeserializeOnceAndSave]
        public class DropButtonSettings
        {
            [Serial]
            public Button.ButtonSettings ButtonSettings;
            [Serial]
            public IntVector2D DropperSize;
            /// <summary>
            /// Each state has a Show and a Hide sprite. Null is allowed and is what Default uses
            /// for all eight.
            /// </summary>
            [Serial]
            public ISprite StateNoneShowSprite;
            [Serial]
            public ISprite StateOverShowSprite;
            [Serial]
            public ISprite StateDownShowSprite;
            [Serial]
            public ISprite StateDisabledShowSprite;
            [Serial]
            public ISprite StateNoneHideSprite;
            [Serial]
            public ISprite StateOverHideSprite;
            [Serial]
            public ISprite StateDownHideSprite;
            [Serial]
            public ISprite StateDisabledHideSprite;


            public DropButtonSettings()
            {

            }
            /// <summary>
            /// Rebuilds the settings from copyFrom so that the new object holds new ButtonSettings
            /// and Sprite instances rather than copyFrom's own references. DropperSize is assigned
            /// directly, and null sprites stay null. copyFrom itself must not be null, since its
            /// fields are read without a check.
            /// </summary>
            public DropButtonSettings(DropButtonSettings copyFrom)
            {
                ButtonSettings = new Button.ButtonSettings(copyFrom.ButtonSettings);
                DropperSize = copyFrom.DropperSize;
                StateNoneShowSprite = (copyFrom.StateNoneShowSprite == null ? null : new Sprite(copyFrom.StateNoneShowSprite));
                StateOverShowSprite = (copyFrom.StateOverShowSprite == null ? null : new Sprite(copyFrom.StateOverShowSprite));
                StateDownShowSprite = (copyFrom.StateDownShowSprite == null ? null : new Sprite(copyFrom.StateDownShowSprite));
                StateDisabledShowSprite = (copyFrom.StateDisabledShowSprite == null ? null : new Sprite(copyFrom.StateDisabledShowSprite));
                StateNoneHideSprite = (copyFrom.StateNoneHideSprite == null ? null : new Sprite(copyFrom.StateNoneHideSprite));
                StateOverHideSprite = (copyFrom.StateOverHideSprite == null ? null : new Sprite(copyFrom.StateOverHideSprite));
                StateDownHideSprite = (copyFrom.StateDownHideSprite == null ? null : new Sprite(copyFrom.StateDownHideSprite));
                StateDisabledHideSprite = (copyFrom.StateDisabledHideSprite == null ? null : new Sprite(copyFrom.StateDisabledHideSprite));
            }

            /// <summary>
            /// Backing cache for Default; null means it has not been built yet.
            /// </summary>
            private static DropButtonSettings _default;

            public static DropButtonSettings Default
            {
                get
                {
                    // Built only on the first read. Later reads return the same object, so edits
                    // made to it are seen by every later user of Default. Its ButtonSettings is
                    // whatever Button.ButtonSettings.Default returned at that first read. Setting
                    // Default to null makes the next read build a fresh one.
                    if (_default == null)
                    {
                        _default = new DropButtonSettings()
                        {
                            ButtonSettings = Button.ButtonSettings.Default,
                            DropperSize = IntVector2D.Zero,
                            StateNoneShowSprite = null,
                            StateOverShowSprite = null,
                            StateDownShowSprite = null,
                            StateDisabledShowSprite = null,
                            StateNoneHideSprite = null,
                            StateOverHideSprite = null,
                            StateDownHideSprite = null,
                            StateDisabledHideSprite = null,
                        };
                    }
                    return _default;
                }
                set
                {
                    _default = value;
                }
            }
        }



        /// <summary>
        /// Runs the base class's parameterless constructor and does not pass
        /// DropButtonSettings.Default.
        /// </summary>
        public DropButton()
        {
            
        }
        public DropButton(DropButtonSettings settings)
            : base(settings)
        {

        }
    }
}
