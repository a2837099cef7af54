using System;
using Halfling.IO;
using Halfling.Serialization;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents a shader.
	/// </summary>
	[TrackMultipleReferences]
	public abstract partial class Shader : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Shader"/> class.
		/// </summary>
		/// <param name="createParams">The parameters necessary to create the shader.</param>
		protected Shader(CreationParameters createParams)
		{
			if (createParams == null) throw new ArgumentNullException(nameof(createParams));
			CreateParams = createParams;
		}

		/// <summary>
		/// Represents the parameters necessary to create a shader.
		/// </summary>
		public class CreationParameters
		{
			/// <summary>
			/// Gets the absolute path of the shader source file.
			/// </summary>
			public AbsolutePath FilePath { get; }

			/// <summary>
			/// Gets the shader vertex entry point.
			/// </summary>
			public string VertexEntryPoint { get; }

			/// <summary>
			/// Gets the shader pixel entry point.
			/// </summary>
			public string PixelEntryPoint { get; }

			/// <summary>
			/// Initializes a new instance of the <see cref="CreationParameters"/> class.
			/// </summary>
			public CreationParameters(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
			{
				FilePath = filepath;
				VertexEntryPoint = vertexEntryPoint;
				PixelEntryPoint = pixelEntryPoint;
			}

			/// <summary>
			/// Determines whether the current object is equal to <paramref name="other"/>.
			/// </summary>
			/// <param name="other">The object to check.</param>
			/// <returns><see langword="true"/> if <paramref name="other"/> is equal; <see langword="false"/> otherwise.</returns>
			public bool Equals(CreationParameters other)
			{
				if (ReferenceEquals(other, null)) return false;
				if (ReferenceEquals(this, other)) return true;
				return Equals(FilePath, other.FilePath)
					&& VertexEntryPoint == other.VertexEntryPoint
					&& PixelEntryPoint == other.PixelEntryPoint;
			}

			/// <inheritdoc cref="Equals(CreationParameters)"/>
			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				if (ReferenceEquals(this, obj)) return true;
				if (obj.GetType() != GetType()) return false;
				return Equals((CreationParameters)obj);
			}

			/// <inheritdoc/>
			public override int GetHashCode()
			{
				var result = FilePath?.GetHashCode() ?? 0;
				result = (result * 397) ^ VertexEntryPoint.GetHashCode();
				result = (result * 397) ^ PixelEntryPoint.GetHashCode();
				return result;
			}
			/// <inheritdoc cref="Equals(CreationParameters)"/>
			public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
			{
				return Equals(cp1, cp2);
			}
			/// <inheritdoc cref="Equals(CreationParameters)"/>
			public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
			{
				return !Equals(cp1, cp2);
			}
		}

		/// <summary>
		/// Releases all resource used by this <see cref="Shader"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <inheritdoc cref="Dispose()"/>
		/// <param name="disposing">Whether we should dispose <see langword="managed"/> resources or not.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				var gfx = GetGraphicsManager();
				if (gfx.Shader == this) gfx.Shader = null;
			}
		}

		/// <summary>
		/// Gets the shader constant object corresponding to the specified shader constant type and name.
		/// </summary>
		/// <param name="name">The shader constant name.</param>
		/// <param name="type">The shader constant type.</param>
		/// <returns>The object corresponding to the shader constant.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">There is no shader constant with type <paramref name="type"/> and name <paramref name="name"/>.</exception>
		public ShaderConstant GetConstant(string name, ShaderConstantType type)
		{
			return GetConstant(ShaderConstantID.Lookup(name, type), type);
		}

		/// <summary>
		/// Attempts to get the shader constant object corresponding to the specified shader constant type and name.
		/// </summary>
		/// <param name="name">The shader constant name.</param>
		/// <param name="type">The shader constant type.</param>
		/// <param name="sc">The object corresponding to the shader constant.  <see langword="null"/> if there is no shader constant with type <paramref name="type"/> and name <paramref name="name"/>.</param>
		/// <returns><see langword="true"/> if there is a shader constant with type <paramref name="type"/> and name <paramref name="name"/>; <see langword="false"/> otherwise.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
		public bool TryGetConstant(string name, ShaderConstantType type, out ShaderConstant sc)
		{
			if (!ShaderConstantID.TryLookup(name, type, out var sci))
			{
				sc = null;
				return false;
			}
			return TryGetConstant(sci, type, out sc);
		}

		/// <summary>
		/// Determines whether the current shader defines a constant with the specified name and type.
		/// </summary>
		/// <param name="name">The shader constant name.</param>
		/// <param name="type">The shader constant type.</param>
		/// <returns><see langword="true"/> if there is a shader constant with type <paramref name="type"/> and name <paramref name="name"/>; <see langword="false"/> otherwise.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
		public bool DefinesConstant(string name, ShaderConstantType type)
		{
			if (!ShaderConstantID.TryLookup(name, type, out var sci)) return false;
			return DefinesConstant(sci, type);
		}
	}

	/// <summary>
	/// Represents a shader constant.
	/// </summary>
	public abstract partial class ShaderConstant
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderConstant"/> class.
		/// </summary>
		protected ShaderConstant(Shader shader, string name, ShaderConstantType type)
		{
			Shader = shader;
			Name = name;
			Type = type;
			ID = ShaderConstantID.Allocate(name, type);
		}

		/// <summary>
		/// Gets the system-defined type corresponding to <see cref="Type"/>.
		/// </summary>
		public Type SystemType => Type.ToSystemType();
	}
}
