using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics {
	/// <summary>
	/// Creates and loads textures, keeps track of the ones that are still alive,
	/// and reads and writes textures as ObjectText.
	/// </summary>
	public abstract partial class TextureFactory: IEnumerable<Texture>, IBaseSerializer<ObjectTextSerializer, IOTNode>, IBaseDeserializer<ObjectTextSerializer, IOTNode> {
		#region Constructors
		/// <summary>
		/// Creates a texture factory that tracks no textures yet.
		/// </summary>
		protected TextureFactory() {
			_textures = new List<WeakReference<Texture>>();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Loads a texture from an image file.
		/// </summary>
		/// <param name="filepath"> The image file to load.  Null or empty returns null. </param>
		/// <param name="sampleMode"> How the texture is sampled. </param>
		/// <param name="uvMode"> How texture coordinates outside the texture are handled. </param>
		/// <param name="mipLevels"> The number of mip levels, or 0 for the full chain. </param>
		/// <param name="colorKey"> The color that is treated as transparent. </param>
		/// <param name="fixTransparentColors"> Whether the colors of transparent pixels are fixed. </param>
		/// <param name="preMultiplyByAlpha"> Whether colors are pre-multiplied by alpha. </param>
		/// <param name="perfMode"> How the texture will be used. </param>
		/// <param name="useExisting"> Whether an already loaded texture with the same settings is returned instead. </param>
		/// <returns> The texture. </returns>
		public Texture Load(string filepath, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false, PerformanceMode perfMode = PerformanceMode.Immutable, bool useExisting = true) {
			ValidateModes(sampleMode, uvMode, perfMode);
			if (string.IsNullOrEmpty(filepath))
				return null;

			if (useExisting) {
				var existing = this.FirstOrDefault(t =>
					(string) (Path) t.CreateParams.FilePath == filepath &&
					t.CreateParams.ColorKey == colorKey &&
					t.CreateParams.FixTransparentColors == fixTransparentColors &&
					t.CreateParams.PreMultiplyByAlpha == preMultiplyByAlpha &&
					t.SampleMode == sampleMode &&
					t.UVMode == uvMode &&
					t.PerformanceMode == perfMode &&
					(t.MipLevels == mipLevels || mipLevels == 0 && t.MipLevels == Texture.GetMipLevelsForSize(t.ActualSize)));
				if (existing != null)
					return existing;
			}

			using (var bmp = new System.Drawing.Bitmap(filepath)) {
				return Track(CreateTexture(bmp, new AbsolutePath(filepath), sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode));
			}
		}

		/// <summary>
		/// Creates a texture from a bitmap.
		/// </summary>
		/// <param name="bmp"> The bitmap holding the pixels.  Null returns null. </param>
		/// <returns> The texture. </returns>
		public Texture Create(System.Drawing.Bitmap bmp, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false, PerformanceMode perfMode = PerformanceMode.Immutable) {
			ValidateModes(sampleMode, uvMode, perfMode);
			if (bmp == null)
				return null;

			return Track(CreateTexture(bmp, (AbsolutePath) null, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode));
		}

		/// <summary>
		/// Creates a texture from an array of pixels.
		/// </summary>
		/// <param name="array"> The pixels.  Null returns null. </param>
		/// <returns> The texture. </returns>
		public Texture Create(Fast2DArray<IntColor> array, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false, PerformanceMode perfMode = PerformanceMode.Immutable) {
			ValidateModes(sampleMode, uvMode, perfMode);
			if (array == null)
				return null;

			return Track(CreateTexture(array, (AbsolutePath) null, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode));
		}

		/// <summary>
		/// Creates an empty texture of the given size.  Immutable textures cannot be created this way.
		/// </summary>
		/// <param name="size"> The size of the texture, at least 1x1. </param>
		/// <returns> The texture. </returns>
		public Texture Create(IntVector2D size, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, PerformanceMode perfMode = PerformanceMode.Static) {
			if (size.X < 1 || size.Y < 1)
				throw new ArgumentException("Size must be at least 1x1.", nameof(size));
			ValidateModes(sampleMode, uvMode, perfMode);
			if (perfMode == PerformanceMode.Immutable)
				throw new ArgumentException("Cannot create immutable textures without specifying initial pixel data.", nameof(perfMode));

			return Track(CreateTexture(size, sampleMode, uvMode, mipLevels, perfMode));
		}

		/// <summary>
		/// Enumerates the textures that are still alive, forgetting the collected ones.
		/// </summary>
		public IEnumerator<Texture> GetEnumerator() {
			lock (_textures) {
				var i = 0;
				while (i < _textures.Count) {
					Texture texture;
					if (_textures[i].TryGetTarget(out texture)) {
						yield return texture;
						i++;
					} else {
						_textures.RemoveAt(i);
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		private Texture Track(Texture texture) {
			lock (_textures)
				_textures.Add(new WeakReference<Texture>(texture));
			return texture;
		}

		private static void ValidateModes(TextureSampleMode sampleMode, TextureUVMode uvMode, PerformanceMode perfMode) {
			if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
				throw new InvalidEnumArgumentException(nameof(sampleMode), (int) sampleMode, typeof(TextureSampleMode));
			if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
				throw new InvalidEnumArgumentException(nameof(uvMode), (int) uvMode, typeof(TextureUVMode));
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException(nameof(perfMode), (int) perfMode, typeof(PerformanceMode));
		}
		#endregion

		#region Serialization
		bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type) {
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			return typeof(Texture).IsAssignableFrom(type);
		}

		void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker) {
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			var texture = (Texture) obj;
			var path = texture != null ? (string) (Path) texture.CreateParams.FilePath : "";
			if (path == null)
				throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");
			var mipLevels = texture != null && texture.MipLevels != Texture.GetMipLevelsForSize(texture.ActualSize) ? texture.MipLevels : 0;

			if (node is OTFieldNode) {
				var onlyPath = texture == null || (
					(Color) texture.CreateParams.ColorKey == Color.Zero &&
					!texture.CreateParams.FixTransparentColors &&
					!texture.CreateParams.PreMultiplyByAlpha &&
					texture.SampleMode == TextureSampleMode.Linear &&
					texture.UVMode == TextureUVMode.Clamp &&
					texture.PerformanceMode == PerformanceMode.Immutable &&
					mipLevels == 0);
				if (onlyPath) {
					if (path == "")
						s.Write(node, (object) "", WriteFlags.None, null);
					else
						s.Write(node, (object) (Path) path, WriteFlags.None, null);
					return;
				}
			}

			var group = node as OTGroupNode ?? OTGroupNode.Replace(node, new string[0], new string[0]);

			if (path != "" || group.Contains("File"))
				s.WriteToPath(group, "File", (object) (Path) path, WriteFlags.None, null);

			if (texture == null)
				return;

			if (texture.SampleMode != TextureSampleMode.Linear || group.Contains("SampleMode"))
				s.WriteToPath(group, "SampleMode", (object) texture.SampleMode, WriteFlags.None, null);
			if (texture.UVMode != TextureUVMode.Clamp || group.Contains("UVMode"))
				s.WriteToPath(group, "UVMode", (object) texture.UVMode, WriteFlags.None, null);
			if (mipLevels != 0 || group.Contains("MipLevels"))
				s.WriteToPath(group, "MipLevels", (object) mipLevels, WriteFlags.None, null);
			if ((Color) texture.CreateParams.ColorKey != Color.Zero || group.Contains("ColorKey"))
				s.WriteToPath(group, "ColorKey", (object) texture.CreateParams.ColorKey, WriteFlags.None, null);
			if (texture.CreateParams.FixTransparentColors || group.Contains("FixTransparentColors"))
				s.WriteToPath(group, "FixTransparentColors", (object) texture.CreateParams.FixTransparentColors, WriteFlags.None, null);
			if (texture.CreateParams.PreMultiplyByAlpha || group.Contains("PreMultiplyByAlpha"))
				s.WriteToPath(group, "PreMultiplyByAlpha", (object) texture.CreateParams.PreMultiplyByAlpha, WriteFlags.None, null);
			if (texture.PerformanceMode != PerformanceMode.Immutable || group.Contains("PerformanceMode"))
				s.WriteToPath(group, "PerformanceMode", (object) texture.PerformanceMode, WriteFlags.None, null);
		}

		bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type) {
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			return type == typeof(Texture);
		}

		object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker) {
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			AbsolutePath file = null;
			var sampleMode = TextureSampleMode.Linear;
			var uvMode = TextureUVMode.Clamp;
			var mipLevels = 0;
			var colorKey = IntColor.Zero;
			var fixTransparentColors = false;
			var preMultiplyByAlpha = false;
			var perfMode = PerformanceMode.Immutable;

			if (node is OTFieldNode) {
				if (s.Read<string>(node, ReadFlags.None, null) != "")
					file = s.Read<AbsolutePath>(node, ReadFlags.None, null);
			} else {
				var group = (OTGroupNode) node;
				if (group.Contains("File")) {
					if (s.Read<string>(group["File"], ReadFlags.None, null) != "")
						file = s.Read<AbsolutePath>(group["File"], ReadFlags.None, null);
				}
				if (group.Contains("SampleMode"))
					sampleMode = s.Read<TextureSampleMode>(group["SampleMode"], ReadFlags.None, null);
				if (group.Contains("UVMode"))
					uvMode = s.Read<TextureUVMode>(group["UVMode"], ReadFlags.None, null);
				if (group.Contains("MipLevels"))
					mipLevels = s.Read<int>(group["MipLevels"], ReadFlags.None, null);
				if (group.Contains("ColorKey"))
					colorKey = s.Read<IntColor>(group["ColorKey"], ReadFlags.None, null);
				if (group.Contains("FixTransparentColors"))
					fixTransparentColors = s.Read<bool>(group["FixTransparentColors"], ReadFlags.None, null);
				if (group.Contains("PreMultiplyByAlpha"))
					preMultiplyByAlpha = s.Read<bool>(group["PreMultiplyByAlpha"], ReadFlags.None, null);
				if (group.Contains("PerformanceMode"))
					perfMode = s.Read<PerformanceMode>(group["PerformanceMode"], ReadFlags.None, null);
			}

			return Load((string) (Path) file, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode, true);
		}
		#endregion
	}
}
