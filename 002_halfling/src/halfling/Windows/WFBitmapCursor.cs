using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.IO;

namespace Halfling.Windows
{
    /// <summary>
    /// Represents a Windows Forms cursor that uses .NET normal bitmaps.
    /// </summary>
    public class WFBitmapCursor : WFBaseCursor
    {
        private readonly Bitmap _baseBitmap;
        private readonly Dictionary<float, ScaledCursorInfo> _scaledCursors =
            new Dictionary<float, ScaledCursorInfo>();
        
        /// <summary>
        /// Initializes a new instance of the WFBitmapCursor class.
        /// </summary>
        /// <param name="bmp">The bitmap that represents the cursor.</param>
        /// <param name="hotspot">The hotspot of the cursor.</param>
        /// <param name="filepath">The path to the cursor file. Null if there is none.</param>
        public WFBitmapCursor(Bitmap bmp, IntVector2D hotspot, AbsolutePath filepath)
            : base((IntVector2D)bmp.Size, hotspot, filepath, null)
        {
            if (bmp == null)
            {
                throw new ArgumentNullException("bmp");
            }

            _baseBitmap = (Bitmap)bmp.Clone();
        }
        
        /// <summary>
        /// Disposes of the resources used by the cursor.
        /// </summary>
        /// <param name="disposing">Indicates whether unmanaged resources which are part of this class instance should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            foreach (var cursor in _scaledCursors.Values)
            {
                DestroyIcon(cursor.IconHandle);
                if (disposing)
                {
                    cursor.SysCursor.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets a System.Windows.Forms.Cursor, that represents this cursor, at a particular scale.
        /// </summary>
        /// <param name="scale">The scale of the cursor.</param>
        public override System.Windows.Forms.Cursor GetSystemCursorForScale(float scale)
        {
            ScaledCursorInfo cursor;
            if (!_scaledCursors.TryGetValue(scale, out cursor))
            {
                if (scale == 1.0f)
                {
                    cursor = CreateCursor(_baseBitmap, HotSpot);
                }
                else
                {
                    var adjustedHotSpot = new IntVector2D((int)(HotSpot.X * scale), (int)(HotSpot.Y * scale));
                    var newSize = new IntVector2D((int)(Size.X * scale), (int)(Size.Y * scale));

                    using (var scaledBmp = new Bitmap(_baseBitmap, (System.Drawing.Size)newSize))
                    {
                        cursor = CreateCursor(scaledBmp, adjustedHotSpot);
                    }
                }

                _scaledCursors.Add(scale, cursor);
            }

            return cursor.SysCursor;
        }
        
        /// <summary>
        /// Creates a cursor from a Bitmap.
        /// </summary>
        /// <param name="bmp">The Bitmap to use as a cursor.</param>
        /// <param name="hotSpot">The origin point of the cursor.</param>
        /// <returns>A ScaledCursorInfo containing information about the created cursor.</returns>
        private static ScaledCursorInfo CreateCursor(Bitmap bmp, IntVector2D hotSpot)
        {
            var ptr = bmp.GetHicon();
            
            var tmp = new IconInfo();
            GetIconInfo(ptr, out tmp);
            tmp.xHotspot = hotSpot.X;
            tmp.yHotspot = hotSpot.Y;
            tmp.fIcon = false;
            
            var iconPtr = ptr;
            ptr = CreateIconIndirect(ref tmp);
            DestroyIcon(iconPtr);
            DeleteObject(tmp.hbmMask);
            DeleteObject(tmp.hbmColor);

            return new ScaledCursorInfo(new System.Windows.Forms.Cursor(ptr), ptr);
        }

        /// <summary>
        /// Stores information about a System.Drawing.Bitmap that has been cached, because it was resized and turned into
        /// a cursor.
        /// </summary>
        public struct ScaledCursorInfo
        {
            /// <summary>
            /// The Windows.Forms representation of this cursor.
            /// </summary>
            public readonly System.Windows.Forms.Cursor SysCursor;

            /// <summary>
            /// A pointer to the Win32 icon representation of this cursor.
            /// </summary>
            public readonly IntPtr IconHandle;

            /// <summary>
            /// Initializes a new instance of the ScaledCursorInfo struct.
            /// </summary>
            /// <param name="sysCursor">The Windows.Forms representation of this cursor.</param>
            /// <param name="iconHandle">A pointer to the Win32 icon representation of this cursor.</param>
            public ScaledCursorInfo(System.Windows.Forms.Cursor sysCursor, IntPtr iconHandle)
            {
                SysCursor = sysCursor;
                IconHandle = iconHandle;
            }
        }
        
        #region Native methods
        private struct IconInfo
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll", EntryPoint = "GetIconInfo")]
        private static extern bool GetIconInfo(IntPtr hIcon, out IconInfo pIconInfo);

        [DllImport("user32.dll", EntryPoint = "CreateIconIndirect")]
        extern static IntPtr CreateIconIndirect(ref IconInfo icon);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);
        #endregion
    }
}
