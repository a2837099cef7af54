// Tests of HalflingPlatformWDX that run without Windows (no device, window or sound card is created).
// They compile when the test project references build/HalflingPlatformWDX and defines HALFLING_PLATFORM_WDX.
#if HALFLING_PLATFORM_WDX
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.D3D11;
using Halfling.Input.Raw;
using Halfling.Windows;
using Halfling.Windows.D3D11;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using Xunit;
using BlendOption = SharpDX.Direct3D11.BlendOption;
using StencilOperation = SharpDX.Direct3D11.StencilOperation;

namespace Halfling.Tests.Platform
{
	public class PlatformWDXTests
	{
		#region Loading

		[Fact]
		public void CreateOnWindowsLoadsWin32PlatformFromBesideTheEngine()
		{
			var platform = Halfling.Platforms.Platform.Create(Halfling.OSPlatform.Windows);
			try
			{
				Assert.Equal("Halfling.Platforms.Win32.Win32Platform", platform.GetType().FullName);
				Assert.Equal("HalflingPlatformWDX", platform.GetType().Assembly.GetName().Name);
			}
			finally
			{
				platform.Dispose();
			}
		}

		#endregion

		#region Shader constant typing

		private static ShaderReflectionVariable Variable(string name, ShaderVariableClass cls, ShaderVariableType type, int rows, int columns, int elements = 0)
		{
			var typeDesc = new ShaderTypeDescription { Class = cls, Type = type, RowCount = rows, ColumnCount = columns, ElementCount = elements };
			return new ShaderReflectionVariable(new ShaderVariableDescription { Name = name }, new ShaderReflectionType(typeDesc));
		}

		/// <summary>
		/// A float4 colour is typed as the graphics manager refreshes it (Float4), and the IDs the engine's Color property
		/// and the game's allegiance colour set name those constants under that type.
		/// </summary>
		[Fact]
		public void Float4ColorIsTypedAsTheGraphicsManagerRefreshesIt()
		{
			ShaderConstantType? type = D3D11Shader.GetConstantType(Variable("_allegianceColor", ShaderVariableClass.Vector, ShaderVariableType.Float, 1, 4));
			Assert.Equal(ShaderConstantType.Float4, type);
			Assert.Equal("_color", BuiltinShaderConstantIDs.Color.GetConstantName(type.Value));
			Assert.Equal("_allegianceColor", ZennoVik.ShaderConstantIDs.AllegianceColor.GetConstantName(type.Value));
		}

		[Fact]
		public void OnlySettableShaderVariablesBecomeConstants()
		{
			Assert.Equal(ShaderConstantType.Matrix, D3D11Shader.GetConstantType(Variable("_transform", ShaderVariableClass.MatrixColumns, ShaderVariableType.Float, 4, 4)));
			Assert.Equal(ShaderConstantType.Int, D3D11Shader.GetConstantType(Variable("_mode", ShaderVariableClass.Scalar, ShaderVariableType.UInt, 1, 1)));
			Assert.Null(D3D11Shader.GetConstantType(Variable("_rot", ShaderVariableClass.MatrixColumns, ShaderVariableType.Float, 3, 3)));
			Assert.Null(D3D11Shader.GetConstantType(Variable("_offsets", ShaderVariableClass.Vector, ShaderVariableType.Float, 1, 2, elements: 8)));
		}

		#endregion

		#region Display modes and D3D11 enum mappings

		[Fact]
		public void ModeDescriptionBecomesScreenModeWithRoundedRefreshRate()
		{
			var mode = new ModeDescription(1920, 1080, new Rational(60000, 1001), Format.B8G8R8A8_UNorm);
			Assert.Equal(new ScreenMode(1920, 1080, 60), mode.ToScreenMode());
		}

		[Fact]
		public void BlendAndStencilSettingsMapToD3D11()
		{
			Assert.Equal(BlendOption.InverseSourceAlpha, BlendFactor.SourceAlphaComplement.ToD3DBlendOption());
			Assert.Equal(StencilOperation.Zero, StencilModification.SetToZero.ToD3DStencilOperation());
			Assert.Throws<ArgumentOutOfRangeException>(() => ((StencilComparison)(-1)).ToD3DComparison());
		}

		#endregion

		#region Primitives

		[StructLayout(LayoutKind.Sequential)]
		private struct TestVert
		{
			[VertexField(SemanticClass.Position)] public Vector3D Position;
			[VertexField(SemanticClass.Color)] public Color Color;
			[VertexField(SemanticClass.TexCoord)] public Vector2D UV;
		}

		[StructLayout(LayoutKind.Sequential)]
		[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(TestVert))]
		private struct TestQuad
		{
			public TestVert V1, V2, V3, V4;
		}

		[Fact]
		public void QuadIsDrawnAsATwoTriangleStrip()
		{
			var info = new PrimitiveInfo(typeof(TestQuad));
			Assert.Equal(PrimitiveTopology.TriangleList, info.UnderlyingTopology);
			Assert.Equal(4, info.TotalVertexCount);
			Assert.Equal(new ushort[] { 0, 1, 2, 2, 1, 3 }, info.IndexPattern);
			Assert.Equal(D3D11GraphicsManager.INDEX_BUFFER_COUNT / 6, info.IndexBufferPrimitives);
			Assert.Equal(new[] { "POSITION", "COLOR", "TEXCOORD" }, Array.ConvertAll(info.InputElements, e => e.SemanticName));
			Assert.Equal(Format.R32G32B32A32_Float, info.InputElements[1].Format);
		}

		/// <summary>
		/// The game's ship-sprite and background quads have a layout: four vertices, every field an input element of
		/// its own semantic.
		/// </summary>
		[Fact]
		public void GameQuadsHaveLayouts()
		{
			foreach (PrimitiveInfo info in new[] { PrimitiveInfos<ZennoVik.Ships.Rendering.AtlasQuad>.Info, PrimitiveInfos<ZennoVik.Game.Backgrounds.BGQuad>.Info })
			{
				Assert.Equal(4, info.TotalVertexCount);
				Assert.Equal(info.VertexType.GetFields().Length, info.InputElements.Select(e => e.SemanticName + e.SemanticIndex).Distinct().Count());
			}
		}

		#endregion

		#region Raw input

		[Fact]
		public void RawKeyboardEventsMapToScanCodeSlots()
		{
			// Up arrow is E0 48; Pause arrives as E1 1D and takes slot 45; NumLock arrives as a plain 45 and takes the extended slot 145; VK 0xFF is a fake event.
			Assert.Equal(RawInputManager.HwKeyScanCodes["UpArrow"], RawInputManager.GetScanCodeIndex(0x48, 0x02, 0x26));
			Assert.Equal(RawInputManager.HwKeyScanCodes["Pause"], RawInputManager.GetScanCodeIndex(0x1D, 0x04, 0x13));
			Assert.Equal(RawInputManager.HwKeyScanCodes["NumLock"], RawInputManager.GetScanCodeIndex(0x45, 0x00, 0x90));
			Assert.Equal(-1, RawInputManager.GetScanCodeIndex(0x2A, 0x02, 0xFF));
		}

		[Fact]
		public void RawMouseButtonFlagsAreReadWhereWindowsWritesThem()
		{
			// Native RAWMOUSE: USHORT usFlags, then a 4-byte aligned union of usButtonFlags/usButtonData; 24 bytes in all.
			var rawMouse = typeof(RawInputManager).GetNestedType("RAWMOUSE", System.Reflection.BindingFlags.NonPublic);
			Assert.Equal(4, (int)Marshal.OffsetOf(rawMouse, "ButtonFlags"));
			Assert.Equal(6, (int)Marshal.OffsetOf(rawMouse, "ButtonData"));
			Assert.Equal(24, Marshal.SizeOf(rawMouse));
		}

		#endregion
	}
}
#endif
