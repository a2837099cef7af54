// Stand-in for SharpDX.D3DCompiler 4.0.1 (ShaderReflection and its descriptions), which no registry serves.
// Reflection needs compiled bytecode, which this build cannot make; the types carry what 002_halfling reads.
using System;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
	public enum ShaderInputType
	{
		ConstantBuffer = 0,
		TextureBuffer = 1,
		Texture = 2,
		Sampler = 3,
	}

	public enum ShaderVariableClass
	{
		Scalar = 0,
		Vector = 1,
		MatrixRows = 2,
		MatrixColumns = 3,
		Object = 4,
		Struct = 5,
	}

	public enum ShaderVariableType
	{
		Void = 0,
		Bool = 1,
		Int = 2,
		Float = 3,
		String = 4,
		Texture = 5,
		Texture1D = 6,
		Texture2D = 7,
		Texture3D = 8,
		TextureCube = 9,
		Sampler = 10,
		UInt = 19,
		UInt8 = 20,
		Double = 39,
	}

	public enum SystemValueType
	{
		Undefined = 0,
		Position = 1,
	}

	public enum RegisterComponentType
	{
		Unknown = 0,
		UInt32 = 1,
		SInt32 = 2,
		Float32 = 3,
	}

	public struct ShaderDescription
	{
		public int ConstantBuffers;
		public int BoundResources;
		public int InputParameters;
		public int OutputParameters;
	}

	public struct ShaderParameterDescription
	{
		public string SemanticName;
		public int SemanticIndex;
		public int Register;
		public SystemValueType SystemValueType;
		public RegisterComponentType ComponentType;
		public int Stream;
	}

	public struct ConstantBufferDescription
	{
		public string Name;
		public int VariableCount;
		public int Size;
	}

	public struct ShaderVariableDescription
	{
		public string Name;
		public int StartOffset;
		public int Size;
	}

	public struct ShaderTypeDescription
	{
		public ShaderVariableClass Class;
		public ShaderVariableType Type;
		public int RowCount;
		public int ColumnCount;
		public int ElementCount;
		public int MemberCount;
		public int Offset;
		public string Name;
	}

	public struct InputBindingDescription
	{
		public string Name;
		public ShaderInputType Type;
		public int BindPoint;
		public int BindCount;
		public ShaderResourceViewDimension Dimension;
	}

	public class ShaderReflectionType
	{
		public ShaderTypeDescription Description { get; }

		public ShaderReflectionType(ShaderTypeDescription description)
		{
			Description = description;
		}
	}

	public class ShaderReflectionVariable : IDisposable
	{
		private readonly ShaderReflectionType _type;

		public ShaderVariableDescription Description { get; }

		public ShaderReflectionVariable(ShaderVariableDescription description, ShaderReflectionType type)
		{
			Description = description;
			_type = type;
		}

		public ShaderReflectionType GetVariableType()
		{
			return _type;
		}

		public void Dispose()
		{
		}
	}

	public class ConstantBuffer : IDisposable
	{
		private readonly ShaderReflectionVariable[] _variables;

		public ConstantBufferDescription Description { get; }

		public ConstantBuffer(ConstantBufferDescription description, ShaderReflectionVariable[] variables)
		{
			Description = description;
			_variables = variables ?? new ShaderReflectionVariable[0];
		}

		public ShaderReflectionVariable GetVariable(int index)
		{
			return _variables[index];
		}

		public void Dispose()
		{
		}
	}

	public class ShaderReflection : IDisposable
	{
		public ShaderDescription Description { get; }

		public ShaderReflection(byte[] shaderBytecode)
		{
			if (shaderBytecode == null)
				throw new ArgumentNullException(nameof(shaderBytecode));
			// Unlike SharpDX, which reads reflection data out of compiled bytecode, this stub
			// throws NotSupportedException for any non-null input.
			throw new NotSupportedException(ShaderBytecode.NoCompilerMessage);
		}

		public ConstantBuffer GetConstantBuffer(int index)
		{
			// Any index throws here, as it does in the input, output and binding getters below.
			// SharpDX returns the description at a valid index.
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public ShaderParameterDescription GetInputParameterDescription(int index)
		{
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public ShaderParameterDescription GetOutputParameterDescription(int index)
		{
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public InputBindingDescription GetResourceBindingDescription(int index)
		{
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public InputBindingDescription GetResourceBindingDescription(string name)
		{
			// In this stub, every name fails with InvalidArg. SharpDX looks the binding up by its
			// name.
			throw new SharpDXException(Result.InvalidArg);
		}

		public void Dispose()
		{
		}
	}
}
