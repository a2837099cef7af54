/*
 * Base types for shaders identified by a file path and vertex and pixel entry points, and for
 * their named constants. CreationParameters gives those three values value equality, so equal sets
 * compare and hash alike. Name-based constant lookups resolve the name and type to a
 * ShaderConstantID, then defer to the ID-based overloads.
 */
using System;
using Halfling.IO;
using Halfling.Serialization;

namespace Halfling.Graphics
{
	[TrackMultipleReferences]
	public abstract partial class Shader : IDisposable
	{
		public class CreationParameters
		{
			public AbsolutePath FilePath { get; }
			public string VertexEntryPoint { get; }
			public string PixelEntryPoint { get; }

			public CreationParameters(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
			{
				this.FilePath = filepath;
				this.VertexEntryPoint = vertexEntryPoint;
				this.PixelEntryPoint = pixelEntryPoint;
			}

			public bool Equals(CreationParameters other)
			{
				if(Object.ReferenceEquals(other, null))
					return false;

				if(Object.ReferenceEquals(this, other))
					return true;

				// The path is compared with Object.Equals, which accepts a null path. Entry points
				// are compared as strings by value.
				return Object.Equals(this.FilePath, other.FilePath) &&
				       this.VertexEntryPoint == other.VertexEntryPoint &&
					   this.PixelEntryPoint == other.PixelEntryPoint;
			}

			public override bool Equals(Object obj)
			{
				if(Object.ReferenceEquals(obj, null))
					return false;

				if(Object.ReferenceEquals(this, obj))
					return true;

				// An exact type match is required, so a derived parameters object never equals a
				// base one.
				if(obj.GetType() != this.GetType())
					return false;

				return Equals((CreationParameters)obj);
			}
			public override int GetHashCode()
			{
				unchecked
				{
					// A null path hashes as 0. Each later field is folded in by multiplying by 397
					// and XORing, and overflow wraps inside the unchecked block.
					int hash = (this.FilePath?.GetHashCode() ?? 0);
					hash = (hash * 397) ^ this.VertexEntryPoint.GetHashCode();
					hash = (hash * 397) ^ this.PixelEntryPoint.GetHashCode();
					return hash;
				}
			}

			public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
			{
				// Goes through Object.Equals, so two nulls are equal and a single null is not,
				// without throwing.
				return Object.Equals(cp1, cp2);
			}
			public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
			{
				return !Object.Equals(cp1, cp2);
			}
		}

		protected Shader(CreationParameters createParams)
		{
			if(createParams == null)
				throw new ArgumentNullException("createParams");

			this.CreateParams = createParams;
		}

		public void Dispose()
		{
			Dispose(true);
		}
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				GraphicsManager gfx = this.GetGraphicsManager();
				// Unbinds this shader only if it is the one currently set on the manager, so the
				// manager does not keep a disposed shader.
				if(gfx.Shader == this)
				{
					gfx.Shader = null;
				}
			}
		}

		public ShaderConstant GetConstant(string name, ShaderConstantType type)
		{
			return GetConstant(ShaderConstantID.Lookup(name, type), type);
		}
		public bool TryGetConstant(string name, ShaderConstantType type, out ShaderConstant sc)
		{
			ShaderConstantID id;
			// An unknown name and type pair yields false and a null constant without asking this
			// shader.
			if(!ShaderConstantID.TryLookup(name, type, out id))
			{
				sc = null;
				return false;
			}
			return TryGetConstant(id, type, out sc);
		}
		public bool DefinesConstant(string name, ShaderConstantType type)
		{
			ShaderConstantID id;
			if(!ShaderConstantID.TryLookup(name, type, out id))
			{
				return false;
			}
			return DefinesConstant(id, type);
		}
	}

	public abstract partial class ShaderConstant
	{
		public Type SystemType
		{
			get { return this.Type.ToSystemType(); }
		}

		protected ShaderConstant(Shader shader, string name, ShaderConstantType type)
		{
			this.Shader = shader;
			this.Name = name;
			this.Type = type;
			// The ID comes from ShaderConstantID.Allocate for the same name and type pair that the
			// Shader name lookups resolve.
			this.ID = ShaderConstantID.Allocate(name, type);
		}
	}
}
