/*
 * Edits Texture values by stacking the generic editor for the texture object above a preview of
 * the image. The builder delegate goes to EditorHelpers.CreateNullableGui, which produces the
 * returned GUI and its updater.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using System;

namespace Halfling.Developer.Editing.CustomEditors
{
    [DefaultEditor]
    public class TextureEditor : EditorBase
    {
        #region Methods (2) 

        // Public Methods (2) 

        public override bool CanEdit(EditorCreator ec, Type type)
        {
            // Accepts Texture and any type assignable to it.
            return typeof(Texture).IsAssignableFrom(type);
        }

        public override IGui CreateGui(EditorCreator ec, Type type, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
        {
            formFactor = GuiFormFactor.ExpandableBelowIndentedOrPopout;
            // The builder receives the texture object and returns, through onUpdate1, the updater
            // that comes from the generic editor.
            GuiCreator gc = delegate(object obj, out GuiUpdater onUpdate1)
            {
                Box box = new Box()
                {
                    DrawFlags = DrawFlags.None,
                    LayoutMode = LayoutMode.Docking,
                    AutoHeight = true,
                    ClipChildren = false,
                    ControlPadding = new ControlPadding(1, 1),
                    DockMode = DockMode.Top
                };

                // The generic editor shares the caller's flags and onValueChanged, so its edits
                // are reported directly to the caller.
                IGui main = ec.CreateGui(obj, flags, onValueChanged, out onUpdate1, true, false);
                box.Add(main);

                // The preview is fixed at 3 * 16 = 48 units high and draws the texture as its
                // sprite, stretched while keeping its aspect ratio. The cast requires obj to be a
                // Texture.
                WindowBox preview = new WindowBox(false, false)
                {
                    DrawFlags = DrawFlags.Bottom,
                    TitleBox = { Visible = false },
                    DockMode = DockMode.Top,
                    Size = new IntVector2D(0, 3 * 16),
                    MinSize = new IntVector2D(0, 3 * 16),
                    StateNoneSprite = (Texture)obj,
                    SpriteSizeMode = SpriteSizeMode.StretchMaintainAspect,
                    ClampToParentBounds = false,
                };
                box.Add(preview);

                return box;
            };

            return EditorHelpers.CreateNullableGui(ec, curValue, type, gc, onValueChanged, out onUpdate, flags);
        }

        #endregion Methods 
    }
}
