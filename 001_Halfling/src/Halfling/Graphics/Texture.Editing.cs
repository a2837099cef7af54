/*
 * Makes a texture editable in the developer editor. Both the form factor and the GUI hand off to
 * the EditorFactory's generic handling for the Texture type. Before that, the GUI shows the pixel
 * size and the texture itself: an inline image, or a preview button when popouts are allowed.
 */
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick;
using Halfling.IO;

namespace Halfling.Graphics
{
    public abstract partial class Texture : IEditable
    {
        #region Editor
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            return ef.GetEditorFormFactor(typeof(Texture), member, this, curPath, flags, false, true);
        }

        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            using (gui.InlineLabelLayout("Size"))
            {
                gui.Label($"{ActualSize.X} x {ActualSize.Y}", QuickWidgetModifiers.TextAlignLeft);
            }

            // The popout needs a GuiRoot, which supplies the mouse location for placing the window
            // and hosts it as a child; otherwise the texture is drawn inline.
            if (ef.AllowPopouts && gui.Root is GuiRoot guiRoot)
            {
                // Show a button that opens a resizable preview window.
                if (gui.ImageButton("PREVIEW", this))
                {
                    WindowBox previewWindow = new WindowBox();
                    previewWindow.Width = 200;
                    previewWindow.Height = 200;
                    previewWindow.Location = guiRoot.UIMouseLocation;
                    AbsolutePath filePath = CreateParams.FilePath;
                    // The title falls back to "Texture" when the creation parameters hold no file
                    // path.
                    previewWindow.TitleText = filePath != null ? (string)(Path)filePath : "Texture";
                    Halfling.Gui.Image image = new Halfling.Gui.Image(this);
                    image.AnchorRect = AnchorPresets.Fill;
                    image.Sprite.ScaleMode = SpriteScaleMode.FitMaintainAspect;
                    previewWindow.AddChild(image);
                    guiRoot.AddChild(previewWindow);
                    // Closing the preview removes the window from the root widget's children.
                    previewWindow.CloseButton.Clicked += (sender, e) => guiRoot.RootWidget.Children.Remove(previewWindow);
                }
            }
            else
                gui.Image(this);

            // The member editors below the size and preview come from the factory's generic
            // handling, with the same two flags as the form factor.
            return ef.OnEditorGui(gui, typeof(Texture), member, this, curPath, flags, false, true);
        }
        #endregion
    }
}
