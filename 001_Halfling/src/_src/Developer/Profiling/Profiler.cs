/*
 * Collects nested, named timing samples one frame at a time and exposes the last finished frame to
 * readers. BeginFrame restarts a shared stopwatch. BeginSample and EndSample push and pop a stack
 * of open samples stamped with its elapsed time. EndFrame checks that the stack is empty, records
 * the frame total and swaps the two sample lists. The recording methods are Conditional, so their
 * calls compile away unless PROFILER is defined where they are made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Halfling.Core.Logging;
using Halfling.Graphics;

namespace Halfling.Developer.Profiling
{
	public static class Profiler
	{
		private static readonly Stopwatch _stopwatch = new Stopwatch();
		/// <summary>
		/// Double-buffered: samples of the frame in progress go here, while _prevFrameSamples holds
		/// the finished frame that readers see.
		/// </summary>
		private static List<Sample> _currentSamples = new List<Sample>();
		private static List<Sample> _prevFrameSamples = new List<Sample>();
		private static readonly Stack<Sample> _sampleStack = new Stack<Sample>();
		private static bool _frameStarted;
		private static TimeSpan _totalPrevFrameTime;


		public static void GetLastFrameProfilingInfo(Queue<Sample> samples, out TimeSpan totalFrameTime)
		{
			if (samples == null)
			{
				throw new ArgumentNullException(nameof(samples));
			}

			// Appends without clearing the queue, so the caller controls what comes before these
			// samples.
			for (var i = 0; i < _prevFrameSamples.Count; i++)
			{
				samples.Enqueue(_prevFrameSamples[i]);
			}
			totalFrameTime = _totalPrevFrameTime;
		}


		[Conditional("PROFILER")]
		public static void BeginFrame()
		{
			if (_frameStarted)
			{
				throw new InvalidOperationException("Frame has already begun.");
			}
			_frameStarted = true;
			_stopwatch.Restart();
		}


		[Conditional("PROFILER")]
		public static void EndFrame()
		{
			if (!_frameStarted)
			{
				throw new InvalidOperationException("Frame has not begun.");
			}

			if (_sampleStack.Count > 0)
			{
				throw new InvalidOperationException("Too many BeginSample() calls made without enough EndSample() calls to match.");
			}

			_stopwatch.Stop();

			_totalPrevFrameTime = _stopwatch.Elapsed;

			// The swap reuses the older list as the new current one, so the frame just ended stays
			// readable until the next EndFrame.
			var temp = _currentSamples;
			_currentSamples = _prevFrameSamples;
			_prevFrameSamples = temp;
			_currentSamples.Clear();

			_frameStarted = false;
		}


		[Conditional("PROFILER")]
		public static void BeginSample(string name, Color color = default(Color))
		{
			// Outside a frame, or while paused, the stopwatch is stopped and the sample is
			// silently dropped.
			if (!_stopwatch.IsRunning)
			{
				return;
			}

			// Halting the stopwatch during bookkeeping keeps the profiler's own overhead out of
			// the sample and frame times.
			_stopwatch.Stop();
			try
			{
				if (name == null)
				{
					throw new ArgumentNullException(nameof(name));
				}

				// An unset color inherits the enclosing sample's color, or white at top level.
				if (color == Color.Zero) // Empty color
				{
					if (_sampleStack.Count > 0)
					{
						color = _sampleStack.Peek().Color;
					}
					else
					{
						color = Color.White;
					}
				}

				var parentSample = _sampleStack.Count > 0 ? _sampleStack.Peek() : null;
				var sample = new Sample(parentSample, _stopwatch.Elapsed, name, color);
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
			if (!_stopwatch.IsRunning)
			{
				return;
			}

			_stopwatch.Stop();
			try
			{
				if (_sampleStack.Count == 0)
				{
					throw new InvalidOperationException("Too many calls to EndSample().");
				}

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
	}
}
