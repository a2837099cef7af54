// Stand-in for SharpDX.D3DCompiler 4.0.1 (ShaderBytecode, CompilationResult, Include, flags), which no registry serves.
// There is no HLSL compiler here: every compile returns a failed result whose message says so.
using System;
using System.IO;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
	[Flags]
	public enum ShaderFlags
	{
		None = 0,
		Debug = 1,
		SkipValidation = 2,
		SkipOptimization = 4,
		OptimizationLevel0 = 16384,
		OptimizationLevel1 = 0,
		OptimizationLevel2 = 49152,
		OptimizationLevel3 = 32768,
	}

	[Flags]
	public enum EffectFlags
	{
		None = 0,
	}

	public enum IncludeType
	{
		Local = 0,
		System = 1,
	}

	public interface Include : ICallbackable
	{
		Stream Open(IncludeType type, string fileName, Stream parentStream);

		void Close(Stream stream);
	}

	public class ShaderBytecode : IDisposable
	{
		public const string NoCompilerMessage = "The HLSL compiler (d3dcompiler) is not available in this build.";

		public byte[] Data { get; }

		public ShaderBytecode(byte[] data)
		{
			Data = data;
		}

		public static CompilationResult Compile(byte[] shaderSource, string entryPoint, string profile, ShaderFlags shaderFlags,
			EffectFlags effectFlags, ShaderMacro[] defines)
		{
			if (shaderSource == null)
				throw new ArgumentNullException(nameof(shaderSource));
			// Unlike SharpDX, which compiles the HLSL through d3dcompiler, this stub only checks
			// the source for null and then returns a failed result with null Bytecode for every
			// entry point, profile and flag.
			return new CompilationResult(null, Result.Fail, NoCompilerMessage);
		}

		public static CompilationResult CompileFromFile(string fileName, string entryPoint, string profile, ShaderFlags shaderFlags,
			EffectFlags effectFlags, ShaderMacro[] defines, Include include)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("Could not find file '" + fileName + "'.", fileName);
			return new CompilationResult(null, Result.Fail, NoCompilerMessage);
		}

		public void Dispose()
		{
		}
	}

	public class CompilationResult : IDisposable
	{
		public ShaderBytecode Bytecode { get; }

		public Result ResultCode { get; }

		public string Message { get; }

		public bool HasErrors => ResultCode.Failure;

		public CompilationResult(ShaderBytecode bytecode, Result resultCode, string message)
		{
			Bytecode = bytecode;
			ResultCode = resultCode;
			Message = message;
		}

		public void Dispose()
		{
			Bytecode?.Dispose();
		}
	}
}
