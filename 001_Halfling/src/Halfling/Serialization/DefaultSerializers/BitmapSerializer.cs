/*
 * Stores a Bitmap as a two-dimensional IntColor array through the generic writer and rebuilds it
 * on read, so the array and color serializers decide the actual encoding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Halfling.Graphics;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class BitmapSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Bitmap);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            var bitmap = (Bitmap)obj;
            // Rows come first: a bitmap 4 pixels wide and 3 high becomes IntColor[3, 4], which is
            // read back as width GetLength(1) and height GetLength(0).
            var colors = new IntColor[bitmap.Height, bitmap.Width];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    colors[y, x] = bitmap.GetPixel(x, y);
                }
            }
            writer.Write(colors);
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Bitmap);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            var colors = reader.Read<IntColor[,]>();
            // The result is always 32-bit ARGB, whatever the pixel format of the bitmap that was
            // written.
            var bitmap = new Bitmap(colors.GetLength(1), colors.GetLength(0), PixelFormat.Format32bppArgb);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    bitmap.SetPixel(x, y, colors[y, x]);
                }
            }
            return bitmap;
        }
    }
}
