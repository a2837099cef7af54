/*
 * Loads the built-in GUI textures: eight static textures (arrows in four directions, filled and
 * empty check boxes, filled and empty radio buttons) are each made from an embedded byte array
 * wrapped in a MemoryStream and passed to App.Graphics.Textures.Load, with every other argument
 * null.
 */
using System.IO;

using Halfling.Graphics;

namespace Halfling.Gui
{
    public static partial class DefaultResources
    {
        /// <summary>
        /// As a static constructor this runs once, on first use of any DefaultResources member, so
        /// App.Graphics must be ready by then. If a load throws, .NET rethrows it as
        /// TypeInitializationException and the class stays unusable for the rest of the process.
        /// </summary>
        static DefaultResources()
        {
            ArrowLeft = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.ArrowLeft), null, null, null,
                null, null, null, null, null, null);
            ArrowRight = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.ArrowRight), null, null, null,
                null, null, null, null, null, null);
            ArrowUp = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.ArrowUp), null, null, null,
                null, null, null, null, null, null);
            ArrowDown = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.ArrowDown), null, null, null,
                null, null, null, null, null, null);
            CheckFull = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.CheckFull), null, null, null,
                null, null, null, null, null, null);
            CheckEmpty = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.CheckEmpty), null, null, null,
                null, null, null, null, null, null);
            RadioFull = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.RadioFull), null, null, null,
                null, null, null, null, null, null);
            RadioEmpty = App.Graphics.Textures.Load(
                new MemoryStream(HalflingCore.Properties.Resources.RadioEmpty), null, null, null,
                null, null, null, null, null, null);
        }
    }
}
