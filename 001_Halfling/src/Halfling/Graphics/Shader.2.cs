/*
 * Gives shaders a value-comparable record of how they were created (source path plus vertex and
 * pixel entry points) and ways to reach shader constants by name. Name lookups first resolve the
 * name and type to a ShaderConstantID and then call the ID-based overloads. Constructing a
 * ShaderConstant allocates its ID. Disposing a shader clears it from its graphics manager if it is
 * the current shader.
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
				if ((object)other == null) return false;
				if (ReferenceEquals(this, other)) return true;
				// Parameters are equal when the path and both entry points match. FilePath goes
				// through static object.Equals, so two null paths count as equal.
				return Equals(this.FilePath, other.FilePath)
				       && this.VertexEntryPoint == other.VertexEntryPoint
				       && this.PixelEntryPoint == other.PixelEntryPoint;
			}

			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				if (ReferenceEquals(this, obj)) return true;
				// An exact type match is required, so a subclass instance never equals a base
				// instance.
				if (obj.GetType() != this.GetType()) return false;
				return Equals((CreationParameters) obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Combines the three hashes with multiplier 397: h = ((p*397)^v)*397 ^ x,
					// where p, v and x are the path, vertex and pixel hashes, and a null path
					// contributes 0.
					var hashCode = (this.FilePath?.GetHashCode() ?? 0);
					hashCode = (hashCode * 397) ^ this.VertexEntryPoint.GetHashCode();
					hashCode = (hashCode * 397) ^ this.PixelEntryPoint.GetHashCode();
					return hashCode;
				}
			}

			public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
			{
				// Static object.Equals: two nulls are equal and one null is not; otherwise the
				// overridden Equals(object) decides.
				return Equals(cp1, cp2);
			}

			public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
			{
				return !Equals(cp1, cp2);
			}
		}
		
		protected Shader(CreationParameters createParams)
		{
			if (createParams == null) throw new ArgumentNullException(nameof(createParams));
			CreateParams = createParams;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				var gm = GetGraphicsManager();
				// Clears the manager's current shader only when it is this one, so a disposed
				// shader does not stay selected.
				if (gm.Shader == this)
					gm.Shader = null;
			}
		}

		public ShaderConstant GetConstant(string name, ShaderConstantType type)
		{
			return GetConstant(ShaderConstantID.Lookup(name, type), type);
		}

		public bool TryGetConstant(string name, ShaderConstantType type, out ShaderConstant sc)
		{
			ShaderConstantID cid;
			// An unknown name and type pair returns false with a null constant before the shader
			// itself is asked.
			if (!ShaderConstantID.TryLookup(name, type, out cid))
			{
				sc = null;
				return false;
			}
			return TryGetConstant(cid, type, out sc);
		}

		public bool DefinesConstant(string name, ShaderConstantType type)
		{
			ShaderConstantID cid;
			if (!ShaderConstantID.TryLookup(name, type, out cid))
				return false;
			return DefinesConstant(cid, type);
		}
	}
	
	public abstract partial class ShaderConstant
	{
		public Type SystemType => Type.ToSystemType();

		protected ShaderConstant(Shader shader, string name, ShaderConstantType type)
		{
			Shader = shader;
			Name = name;
			Type = type;
			// Each constructed constant obtains its ID from Allocate, whereas Shader's name
			// lookups use Lookup and TryLookup.
			ID = ShaderConstantID.Allocate(name, type);
		}
	}
}
