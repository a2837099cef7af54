using System;
using Halfling.Geometry;
using Halfling.Graphics;
using System.Drawing;

namespace Halfling.Graphics{
	/// <summary>
	/// A class representing an event that occurs when data in a constant is changed.
	/// </summary>
	public partial class ShaderConstantEventArgs : EventArgs {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderConstantEventArgs"/> class.
		/// </summary>
		/// <param name="id">The constant id.</param>
		/// <param name="type">The constant type.</param>
		public ShaderConstantEventArgs(ShaderConstantID id, ShaderConstantType type){
			this.ID = id;
			this.Type = type;
		}
	}
	
	/// <summary>
	/// Provides a set of extension methods for several Halfling and .NET classes.
	/// </summary>
	public static class Extensions {

		#region Shader Stuff

		public static Type ToSystemType(this ShaderConstantType sct){
			switch (sct){
				case ShaderConstantType.Bool:
					return typeof(bool);
				case ShaderConstantType.Int:
					return typeof(int);
				case ShaderConstantType.Float:
					return typeof(float);
				case ShaderConstantType.Vector2D:
					return typeof(Vector2D);
				case ShaderConstantType.Vector3D:
					return typeof(Vector3D);
				case ShaderConstantType.Vector4D:
					return typeof(Vector4D);
				case ShaderConstantType.Color:
					return typeof(Color);
				case ShaderConstantType.Matrix:
					return typeof(Matrix);
				case ShaderConstantType.Texture:
					return typeof(Graphics.Texture);
				default:
					throw new NotSupportedException(
						$"Unknown {nameof(ShaderConstantType)} " +
						$"'{sct}'."
						);
			}
		}

		#endregion




		#region Bitmaps

		/// <summary>
		/// Locks a bitmap into system memory.
		/// </summary>
		/// <param name="bmp">The bitmap to lock.</param>
		/// <param name="flags">Specifies flags that control the behavior of the lock request.</param>
		/// <returns>A new instance of the <see cref="BitmapLock" /> class with the given bitmap data.</returns>
		public static BitmapLock Lock(this Bitmap bmp, System.Drawing.Imaging.ImageLockMode flags) =>
			BitmapLock.LockBitmap(bmp, flags);

		/// <summary>
		/// Copies the contents of one Bitmap to another.
		/// </summary>
		/// <param name="source">The source Bitmap.</param>
		/// <param name="dest">The destination Bitmap.</param>
		/// <param name="destLocation">The location to copy to in a destination Bitmap.</param>
		/// <remarks>Both Bitmaps are locked for the duration of the copy. To
		/// run the method without any location, pass <see cref="IntVector2D.Zero"/> as <paramref name="destLocation"/></remarks>
		public static void CopyTo(this Bitmap source, Bitmap dest, IntVector2D destLocation = new IntVector2D()){
			using (BitmapLock s = source.Lock(System.Drawing.Imaging.ImageLockMode.ReadOnly))
				using (BitmapLock d = dest.Lock(System.Drawing.Imaging.ImageLockMode.WriteOnly))
					s.CopyTo(d, destLocation);
		}

		/// <summary>
		/// Copies the contents of one Bitmap to another.
		/// </summary>
		/// <param name="source">The source Bitmap.</param>
		/// <param name="sourceRect">The region of the source Bitmap to copy from.</param>
		/// <param name="dest">The destination Bitmap.</param>
		/// <param name="destLocation">The location to copy to in a destination Bitmap.</param>
		/// <remarks>Both Bitmaps are locked for the duration of the copy. To
		/// copy to the origin in a destination Bitmap, pass <see cref="IntVector2D.Zero"/> as <paramref name="destLocation"/></remarks>
		public static void CopyTo(this Bitmap source, IntRect sourceRect, Bitmap dest, IntVector2D destLocation){
			using (BitmapLock s = source.Lock(System.Drawing.Imaging.ImageLockMode.ReadOnly))
				using (BitmapLock d = dest.Lock(System.Drawing.Imaging.ImageLockMode.WriteOnly))
					s.CopyTo(sourceRect, d, destLocation);
		}

		#endregion
	}
}
