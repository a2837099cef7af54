using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.IO;
using WinForms = System.Windows.Forms;

namespace Halfling.Windows
{
    /// <summary>
    /// Encapsulates a WinForms cursor into a Halfling cursor.  Supports both Vista-style 32bpp cursors
    /// as well as XP-style formats.
    /// </summary>
    public class WFCursor : Cursor
    {
        #region P/Invoke

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        private static extern bool GetIconInfo(IntPtr hIcon, out IconInfo pIconInfo);

        [DllImport("user32.dll")]
        private static extern IntPtr CreateIconIndirect(ref IconInfo icon);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [StructLayout(LayoutKind.Sequential)]
        private struct IconInfo
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        #endregion

        /// <summary>
        /// Gets the WinForms cursor for this <see cref="WFCursor"/>.
        /// </summary>
        internal WinForms.Cursor SystemCursor { get; private set; }

        private IntPtr _handle;

        /// <summary>
        /// Creates a <see cref="WFCursor"/> from a <see cref="Bitmap"/> with some XOR masking in place to determine where the cursor can be.
        /// <para>Although unmasked cursors work in Windows, it's an unusual case so "without a mask" is not a parameter in this implementation.</para>
        /// </summary>
        /// <param name="bmp">The bitmap to use for the cursor.</param>
        /// <param name="hotspot">The hotspot for the cursor.</param>
        /// <param name="filepath">The path to the file containing this cursor.</param>
        public WFCursor(Bitmap bmp, IntVector2D hotspot, AbsolutePath filepath)
            : base(bmp.Size, hotspot, filepath, null)
        {
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            if (bmp.Width != 32 || bmp.Height != 32)
                throw new InvalidOperationException("Cursors must be exactly 32 by 32 pixels.");

            SystemCursor = CreateCursor(bmp, hotspot, out _handle);
        }

        /// <summary>
        /// Creates a <see cref="WFCursor"/> with a specified system cursor.
        /// </summary>
        /// <param name="sysCursor">The <see cref="WinForms.Cursor"/> to wrap.</param>
        /// <param name="osCursor">The operating system cursor that this cursor references.</param>
        public WFCursor(WinForms.Cursor sysCursor, OSCursor? osCursor)
            : base(sysCursor.Size, sysCursor.HotSpot, null, osCursor)
        {
            if (sysCursor == null)
                throw new ArgumentNullException("sysCursor");

            SystemCursor = sysCursor;
        }

        /// <summary>
        /// Disposes this cursor from memory.
        /// </summary>
        /// <param name="disposing">If true, all managed resources will be disposed as well.  If false, this is being called from the destructor.</param>
        protected override void Dispose(bool disposing)
        {
            DestroyIcon(_handle);
            _handle = IntPtr.Zero;

            if (disposing)
            {
                SystemCursor.Dispose();
            }
        }

        private static WinForms.Cursor CreateCursor(Bitmap bmp, IntVector2D hotSpot, out IntPtr handle)
        {
            handle = bmp.GetHicon();

            IconInfo info = default(IconInfo);
            GetIconInfo(handle, out info);
            info.xHotspot = hotSpot.X;
            info.yHotspot = hotSpot.Y;
            info.fIcon = false;

            IntPtr iconHandle = handle;
            handle = CreateIconIndirect(ref info);
            DestroyIcon(iconHandle);
            DeleteObject(info.hbmMask);
            DeleteObject(info.hbmColor);

            return new WinForms.Cursor(handle);
        }
    }
}
