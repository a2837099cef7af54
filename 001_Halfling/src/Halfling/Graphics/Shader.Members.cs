using System.Collections.Generic;

namespace Halfling.Graphics
{
	public abstract partial class Shader
	{
		/// <summary>Gets what the shader was created from.</summary>
		public CreationParameters CreateParams { get; private set; }

		/// <summary>Gets the graphics manager that owns the shader.</summary>
		protected abstract GraphicsManager GetGraphicsManager();

		/// <summary>Gets the constants the shader declares.</summary>
		public abstract IReadOnlyList<ShaderConstant> Constants { get; }

		/// <summary>Gets the constant with the given ID and type; throws <see cref="KeyNotFoundException"/> if there is none.</summary>
		public abstract ShaderConstant GetConstant(ShaderConstantID id, ShaderConstantType type);

		/// <summary>Gets the constant with the given ID and type if the shader declares it.</summary>
		public abstract bool TryGetConstant(ShaderConstantID id, ShaderConstantType type, out ShaderConstant sc);

		/// <summary>Returns whether the shader declares a constant with the given ID and type.</summary>
		public abstract bool DefinesConstant(ShaderConstantID id, ShaderConstantType type);
	}

	public abstract partial class ShaderConstant
	{
		/// <summary>Gets the shader that declares the constant.</summary>
		public Shader Shader { get; private set; }

		/// <summary>Gets the name of the constant.</summary>
		public string Name { get; private set; }

		/// <summary>Gets the type of the constant.</summary>
		public ShaderConstantType Type { get; private set; }

		/// <summary>Gets the process-wide ID of the constant's name and type.</summary>
		public ShaderConstantID ID { get; private set; }
	}
}
