using System;
using System.Collections.Generic;
using System.Diagnostics;
using Halfling;
using Halfling.Graphics;

namespace Halfling.Developer.Profiling
{
	public static class Profiler
	{
		/// <summary>
		/// Retrieves profiling information about the last confirmed frame.
		/// </summary>
		/// <param name="samples">Queue in which to pile samples. Samples are ordered so that they may be pulled off the front of the queue in a single pass. Parents are added before their children, so they appear sooner in the queue and will be popped off the front first.</param>
		/// <param name="totalFrameTime">Time elapsed during the last frame.</param>
		public static void GetLastFrameProfilingInfo(Queue<Sample> samples, out TimeSpan totalFrameTime)
		{
			if (samples == null)
				throw new ArgumentNullException(nameof(samples));
			for (int i = 0; i < _prevFrameSamples.Count; i++)
				samples.Enqueue(_prevFrameSamples[i]);
			totalFrameTime = _totalPrevFrameTime;
		}


		[Conditional("PROFILER")]
		public static void BeginFrame()
		{
			if (_frameStarted)
				throw new InvalidOperationException("Frame has already begun.");

			_frameStarted = true;
			_stopwatch.Restart();
		}

		[Conditional("PROFILER")]
		public static void EndFrame()
		{
			if (!_frameStarted)
				throw new InvalidOperationException("Frame has not begun.");
			if (_sampleStack.Count > 0)
				throw new InvalidOperationException("Too many BeginSample() calls made without enough EndSample() calls to match.");
			_stopwatch.Stop();

			// Keep track of the time elapsed.
			_totalPrevFrameTime = _stopwatch.Elapsed;

			// Make the current list the old list, and recycle the old list.
			var temp = _currentSamples;
			_currentSamples = _prevFrameSamples;
			_prevFrameSamples = temp;
			_currentSamples.Clear();

			_frameStarted = false;
		}

		[Conditional("PROFILER")]
		public static void BeginSample(string name, Color color = default)
		{
			// If not profiling, we can discount this sample entirely.
			if (!_stopwatch.IsRunning)
				return;
			_stopwatch.Stop();

			try
			{
				// Validate.
				if (name == null)
					throw new ArgumentNullException(nameof(name));
				// Default color.
				if (color == Color.Zero)
				{
					if (_sampleStack.Count > 0)
						color = _sampleStack.Peek().Color;
					else
						color = Color.White;
				}

				// Current sample is parent; create sample.
				var parentSample = _sampleStack.Count > 0 ? _sampleStack.Peek() : null;
				var sample = new Sample(parentSample, _stopwatch.Elapsed, name, color);

				// Set the current sample to this newly created one and add it to the complete list.
				_sampleStack.Push(sample);
				_currentSamples.Add(sample);
			}
			finally
			{
				_stopwatch.Start();
			}
		}

		[Conditional("PROFILER")]
		public static void EndSample()
		{
			// If not profiling, we can discount this sample entirely.
			if (!_stopwatch.IsRunning)
				return;
			_stopwatch.Stop();

			try
			{
				// Make sure we have something sampling.
				if (_sampleStack.Count == 0)
					throw new InvalidOperationException("Too many calls to EndSample().");

				// Pop the sample.
				var sample = _sampleStack.Pop();
				sample.EndTime = _stopwatch.Elapsed;
			}
			finally
			{
				_stopwatch.Start();
			}
		}

		[Conditional("PROFILER")]
		public static void PauseProfiling()
		{
			_stopwatch.Stop();
		}

		[Conditional("PROFILER")]
		public static void ResumeProfiling()
		{
			_stopwatch.Start();
		}


		private static Stopwatch _stopwatch = new Stopwatch();

		/// <summary>
		/// True if the frame has begun via BeginFrame().
		/// </summary>
		private static bool _frameStarted;

		/// <summary>
		/// Collected samples in the current frame.
		/// </summary>
		private static List<Sample> _currentSamples = new List<Sample>();

		/// <summary>
		/// Collected samples from the previous complete frame.
		/// </summary>
		private static List<Sample> _prevFrameSamples = new List<Sample>();

		/// <summary>
		/// Stack of sample regions.
		/// </summary>
		private static Stack<Sample> _sampleStack = new Stack<Sample>();

		private static TimeSpan _totalPrevFrameTime;
	}
}
