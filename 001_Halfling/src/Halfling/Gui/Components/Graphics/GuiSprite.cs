/*
 * GuiSprite keeps a QuadNode render leaf and passes its material and quad properties straight
 * through to that node, while the quad's position follows an IRectProvider. The constructor
 * subscribes to the provider's ScreenRectChanged event and runs the handler once, so the quad
 * starts at the current rect. CopyFrom copies the material first and then the sprite-only values,
 * falling back to defaults when the source is null. WriteTo and ReadContentFrom map the sprite to
 * an object-text group node: writing skips default values unless the key already exists, and
 * reading turns missing keys back into the same defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Halfling.Serialization.Base;
using Halfling.ObjectText;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// A kind of sprite drawn within a GUI component.
	/// Analogue to the <see cref="Sprite"/> graphics object.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class GuiSprite : 
		ISprite,
		IBaseSerializable<ObjectTextSerializer, IOTNode>,
		IBaseContentDeserializable<ObjectTextSerializer, IOTNode>
	{
		[Serialize(Optional = true)]
		public Shader Shader
		{
			get { return _quadNode.Shader; }
			set { _quadNode.Shader = value; }
		}

		[Serialize(Optional = true)]
		public ShaderConstantCollection ShaderConstants
		{
			get { return _quadNode.ShaderConstants; }
			set { _quadNode.ShaderConstants = value; }
		}

		[Serialize(Optional = true)]
		public Texture Texture
		{
			get { return _quadNode.Texture; }
			set { _quadNode.Texture = value; }
		}

		[Serialize(Optional = true)]
		public Color Color
		{
			get { return _quadNode.Color; }
			set { _quadNode.Color = value; }
		}

		[Serialize(Optional = true)]
		public TargetBlendMode TargetBlendMode
		{
			get { return _quadNode.TargetBlendMode; }
			set { _quadNode.TargetBlendMode = value; }
		}

		

		// "sprite stuff"

		[Serialize(Optional = true)]
		public Color VertexColor
		{
			get
			{
				// The getter reads the first vertex only, while the setter colours the whole quad
				// through SetColor.
				return _quadNode.Quad.V1.Color;
			}
			set
			{
				// The quad is read, changed and assigned back, so the change reaches the node
				// through its Quad setter.
				var newQuad = _quadNode.Quad;
				newQuad.SetColor(value);
				_quadNode.Quad = newQuad;
			}
		}

		[Serialize(Optional = true)]
		public Rect UVRect
		{
			get
			{
				// V1 and V4 supply opposite edges; for example, UVs (0,0) and (0.5,1) give a rect
				// with edges 0, 0, 0.5, 1.
				var quad = _quadNode.Quad;
				var v1 = quad.V1.TextureUV;
				var v2 = quad.V4.TextureUV;
				return Rect.FromEdges(
					v1.X,
					v1.Y,
					v2.X,
					v2.Y);
			}
			set
			{
				var quad = _quadNode.Quad;
				quad.SetUVs(value);
				_quadNode.Quad = quad;
			}
		}

		Vector2D ISprite.Size
		{
			// Size comes from the provider's screen rect, not from the texture.
			get { return _rectProvider.ScreenRect.Size; }
		}



		// GuiSprite stuff

		/// <summary>
		/// The underlying <see cref="QuadNode"/> containing the sprite graphic.
		/// </summary>
		public IRenderTreeLeafNode LeafNode
		{
			get { return _quadNode; }
		}

		public GuiSprite(IRectProvider rectProvider)
		{
			_quadNode = new QuadNode();

			if (rectProvider == null)
			{
				throw new ArgumentNullException("rectProvider");
			}

			_quadNode.Name = "GuiSprite";
			_rectProvider = rectProvider;
			_rectProvider.ScreenRectChanged += OnScreenRectChanged;
			// The null sender and args are fine because the handler only reads the provider's
			// current rect.
			OnScreenRectChanged(null, null);
		}

		public GuiSprite(IRectProvider rectProvider, ISprite sprite) : this(rectProvider)
		{
			// The chained constructor runs first, so the quad is already positioned before the
			// copy.
			CopyFrom(sprite);
		}

		public void CopyFrom(IMaterial material)
		{
			if (material != null)
			{
				Shader = material.Shader;
				// The existing collection is cleared and refilled rather than replaced, and a new
				// one is created only when the source has constants.
				ShaderConstants?.Clear();
				if (material.ShaderConstants != null &&
					material.ShaderConstants.Count > 0)
				{
					if (ShaderConstants == null)
					{
						ShaderConstants = new ShaderConstantCollection();
					}
					ShaderConstants.AddRange(material.ShaderConstants);
				}
				Texture = material.Texture;
				Color = material.Color;
				TargetBlendMode = material.TargetBlendMode;
			}
			else
			{
				Shader = null;
				ShaderConstants?.Clear();
				Texture = null;
				Color = Color.White;
				TargetBlendMode = TargetBlendMode.AlphaBlend;
			}
		}

		public void CopyFrom(ISprite sprite)
		{
			// The cast picks the IMaterial overload, and a null sprite passes through as null, so
			// the material defaults are also applied.
			CopyFrom((IMaterial)sprite);
			if (sprite != null)
			{
				VertexColor = sprite.VertexColor;
				UVRect = sprite.UVRect;
			}
			else
			{
				// A null sprite gives a zero vertex colour and UV rect, whereas deserialization
				// defaults the vertex colour to White.
				VertexColor = Color.Zero;
				UVRect = Rect.Zero;
			}
		}

		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(
			ObjectTextSerializer s,
			IOTNode node,
			ProgressTracker progressTracker)
		{
			// Material section
			var group = node as OTGroupNode;
			if (group == null)
			{
				// A node that is not a group is swapped for an empty group before anything is
				// written.
				group = OTGroupNode.Replace(node, new string[0], new string[0]);
			}

			if (Shader != null)
			{
				s.WriteToPath(group, "Shader", Shader);
				if (ShaderConstants != null)
				{
					// Only constants that the current shader defines are written, each under the
					// name from GetConstantName.
					foreach (var ((id, type), value) in ShaderConstants)
					{
						if (Shader.DefinesConstant(id, type))
						{
							s.WriteToPath(group, id.GetConstantName(type), value);
						}
					}
				}
			}
			else
			{
				// Without a shader, a stale Shader key is removed from its parent.
				if (group.Contains("Shader"))
				{
					group["Shader"].Parent.LocalChildren.Remove("Shader");
				}
			}
			// Each value is written when it differs from its read default or when the key already
			// exists, which keeps existing keys in sync.
			if ((Texture != null) || group.Contains("Texture"))
			{
				s.WriteToPath(group, "Texture", Texture);
			}
			if ((TargetBlendMode != TargetBlendMode.AlphaBlend) ||
				group.Contains("TargetBlendMode"))
			{
				s.WriteToPath(group, "TargetBlendMode", TargetBlendMode);
			}
			if (!Color.Equals(Material.GetDefaultColor(group)) ||
				group.Contains("Color"))
			{
				s.WriteToPath(group, "Color", Color);
			}
			if ((VertexColor != Color.White) ||
				group.Contains("VertexColor"))
			{
				s.WriteToPath(group, "VertexColor", VertexColor);
			}

			// GuiSprite extras
			if (group.Contains("UVRect"))
			{
				s.WriteToPath(group, "UVRect", UVRect);
			}
			else
			{
				if (Texture != null)
				{
					// With a texture, the UVs are stored as a pixel Source rect, but only when
					// they differ from the texture's SourceUVRect.
					if (!UVRect.Equals(Texture.SourceUVRect) ||
						group.Contains("Source"))
					{
						s.WriteToPath(group, "Source", Texture.GetPixelSourceRect(UVRect));
					}
				}
				else
				{
					// Without a texture, UVRect is written only when it is non-zero.
					if (UVRect != Rect.Zero)
					{
						s.WriteToPath(group, "UVRect", UVRect);
					}
				}
			}
		}

		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(
			ObjectTextSerializer s,
			IOTNode source,
			ProgressTracker pt)
		{
			var group = source as OTGroupNode;
			if (group == null)
			{
				throw new DeserializeException(
					$"Unable to read Material from non-Group node " +
					$"at path '{source.PathWithFile}'.");
			}

			// The progress weights total 2.1: 1.0 for the shader, 1.0 for the texture, and the
			// rest covers the blend mode and colour.
			using (pt?.BeginSubOperation(2.1f))
			{
				using (pt?.BeginSubOperation(1.0f, "Shader"))
				{
					if (group.Contains("Shader"))
					{
						Shader = s.Read<Shader>(
							group["Shader"], ReadFlags.None, pt);

						// Only constants the loaded shader declares are looked up by name, read as
						// their system type and added.
						foreach (var shaderConstant in Shader.Constants)
						{
							if (group.Contains(shaderConstant.Name))
							{
								var foundValue = s.Read(
									group[shaderConstant.Name],
									shaderConstant.SystemType);
								if (ShaderConstants == null)
								{
									ShaderConstants = new ShaderConstantCollection();
								}
								ShaderConstants.Add(shaderConstant.ID, shaderConstant.Type, foundValue);
							}
						}
					}
				}

				using (pt?.BeginSubOperation(1.0f, "Texture"))
				{
					if (group.Contains("Texture"))
					{
						Texture = s.Read<Texture>(
							group["Texture"], ReadFlags.None, pt);
					}
					else
					{
						// Missing keys fall back to the defaults that WriteTo omits.
						Texture = null;
					}
				}

				if (group.Contains("TargetBlendMode"))
				{
					TargetBlendMode = s.Read<TargetBlendMode>(
						group["TargetBlendMode"]);
				}
				else
				{
					TargetBlendMode = TargetBlendMode.AlphaBlend;
				}
				if (group.Contains("Color"))
				{
					Color = s.Read<Color>(
						group["Color"]);
				}
				else
				{
					Color = Material.GetDefaultColor(group);
				}
			}
			// GuiSprite extras
			if (group.Contains("UVRect"))
			{
				// The UV rect is resolved in order: an explicit UVRect, then a Source pixel rect
				// converted through the texture, then the texture's SourceUVRect, then zero. The
				// texture must already have been read by this point.
				UVRect = s.Read<Rect>(
					group["UVRect"]);
			}
			else if (Texture != null)
			{
				if (group.Contains("Source"))
				{
					UVRect = Texture.GetUVRect(
						s.Read<Rect>(group["Source"]));
				}
				else
				{
					UVRect = Texture.SourceUVRect;
				}
			}
			else
			{
				UVRect = Rect.Zero;
			}
			if (group.Contains("VertexColor"))
			{
				VertexColor = s.Read<Color>(
					group["VertexColor"]);
			}
			else
			{
				VertexColor = Color.White;
			}
		}

		/// <summary>
		/// Occurs when IRectProvider screen rect has changed.
		/// </summary>
		private void OnScreenRectChanged(object sender, RectEventArgs e)
		{
			// The quad's corners are moved to the provider's current screen rect; the UVs and
			// colours stay as they were.
			var quad = _quadNode.Quad;
			quad.SetPosition(_rectProvider.ScreenRect);
			_quadNode.Quad = quad;
		}
	}
}
