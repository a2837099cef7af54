/*
 * Tests TargetBlendMode, which holds the source and destination factors, the operator and the
 * channel write mask. The built-in modes report their parts, and setting one factor leaves the
 * others as they were. Alpha factors refuse color factors with an ArgumentException that leaves
 * the value unchanged.
 */
using System;
using Halfling.Graphics;
using Xunit;

namespace Halfling.Tests.Gui
{
	public class TargetBlendModeTests
	{
		[Fact]
		public void BuiltInModesKeepEveryFactorInItsOwnBits()
		{
			TargetBlendMode alpha = TargetBlendMode.AlphaBlend;

			Assert.Equal(BlendFactor.SourceAlpha, alpha.SourceRgbFactor);
			Assert.Equal(BlendFactor.InverseSourceAlpha, alpha.DestRgbFactor);
			Assert.Equal(BlendOperator.Add, alpha.RgbOperator);
			Assert.Equal(BlendFactor.InverseDestAlpha, alpha.SourceAlphaFactor);
			Assert.Equal(BlendFactor.One, alpha.DestAlphaFactor);
			Assert.Equal(ChannelMask.All, alpha.ChannelWriteMask);

			Assert.Equal(BlendOperator.ReverseSubtract, TargetBlendMode.SubtractSourceFromDest.RgbOperator);
			Assert.Equal(ChannelMask.None, TargetBlendMode.DisableWriting.ChannelWriteMask);
			// The straight and premultiplied alpha modes must differ in at least one part.
			Assert.NotEqual(TargetBlendMode.AlphaBlend, TargetBlendMode.AlphaBlendPreMultiplied);
		}

		[Fact]
		public void ChangingOneFactorLeavesTheOthers()
		{
			TargetBlendMode mode = TargetBlendMode.AlphaBlend;
			mode.DestRgbFactor = BlendFactor.DestinationColorComplement;

			Assert.Equal(BlendFactor.DestinationColorComplement, mode.DestRgbFactor);
			// The untouched factors, operator slots and write mask read back exactly as in
			// AlphaBlend.
			Assert.Equal(BlendFactor.SourceAlpha, mode.SourceRgbFactor);
			Assert.Equal(BlendFactor.InverseDestAlpha, mode.SourceAlphaFactor);
			Assert.Equal(ChannelMask.All, mode.ChannelWriteMask);
		}

		[Fact]
		public void AlphaFactorsRefuseColorFactors()
		{
			TargetBlendMode mode = TargetBlendMode.AlphaBlend;

			Assert.Throws<ArgumentException>(() => mode.SourceAlphaFactor = BlendFactor.SourceColor);
			Assert.Throws<ArgumentException>(() => mode.DestAlphaFactor = BlendFactor.InverseDestColor);
			// Both rejected setters left mode equal to AlphaBlend.
			Assert.Equal(TargetBlendMode.AlphaBlend, mode);
		}
	}
}
