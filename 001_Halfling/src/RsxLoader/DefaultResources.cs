/*
 * Builds the default arrow, check and radio textures from image bytes embedded as resources. Each
 * image is decoded through a System.Drawing bitmap and passed to the app's texture factory. The
 * static constructor runs on first use of DefaultResources, so App.Graphics must be usable by
 * then. TreeItem's Default, for one, reads ArrowDown and ArrowRight.
 */
using Halfling.Graphics;
using System.IO;

namespace Halfling.Gui
{
    public static partial class DefaultResources
    {
        static DefaultResources()
        {
            ArrowLeft = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.ArrowLeft)));
            ArrowRight = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.ArrowRight)));
            ArrowUp = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.ArrowUp)));
            ArrowDown = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.ArrowDown)));
            CheckFull = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.CheckFull)));
            CheckEmpty = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.CheckEmpty)));
            RadioFull = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.RadioFull)));
            RadioEmpty = App.Graphics.Textures.Create(new System.Drawing.Bitmap(new MemoryStream(HalflingCore.Properties.Resources.RadioEmpty)));
        }
    }
}
