// The profiler's entry points are [Conditional("PROFILER")]: define it so these calls are compiled in.
#define PROFILER

using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Developer.Profiling;
using Halfling.Graphics;
using Xunit;

namespace Halfling.Tests.Developer
{
	// The profiler is static: its tests share one collection so they never run at the same time.
	[Collection("Profiler")]
	public class ProfilerTests
	{
		[Fact]
		public void AFrameOfNestedSamplesIsReportedParentsFirstWithInheritedColors()
		{
			Profiler.BeginFrame();
			Profiler.BeginSample("update", Color.Red);
			Profiler.BeginSample("physics");
			Profiler.EndSample();
			Profiler.EndSample();
			Profiler.BeginSample("draw");
			Profiler.EndSample();
			Profiler.EndFrame();

			var samples = new Queue<Sample>();
			Profiler.GetLastFrameProfilingInfo(samples, out var frameTime);
			var list = samples.ToList();

			Assert.Equal(new[] { "update", "physics", "draw" }, list.Select(s => s.Name));
			Assert.Null(list[0].ParentSample);
			Assert.Same(list[0], list[1].ParentSample);
			Assert.Null(list[2].ParentSample);
			// A sample without a color takes its parent's; a top-level one without a color is white.
			Assert.Equal(Color.Red, list[1].Color);
			Assert.Equal(Color.White, list[2].Color);
			Assert.All(list, s => Assert.True(s.Duration >= TimeSpan.Zero && s.EndTime <= frameTime));
		}

		[Fact]
		public void UnbalancedSamplesAndFramesAreRejected()
		{
			Profiler.BeginFrame();
			Assert.Throws<InvalidOperationException>(() => Profiler.BeginFrame());

			Profiler.BeginSample("open");
			Assert.Throws<InvalidOperationException>(() => Profiler.EndFrame());
			Profiler.EndSample();
			Assert.Throws<InvalidOperationException>(() => Profiler.EndSample());
			Profiler.EndFrame();

			Assert.Throws<InvalidOperationException>(() => Profiler.EndFrame());
		}
	}
}
