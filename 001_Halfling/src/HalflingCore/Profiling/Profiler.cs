using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Halfling.Graphics;

namespace Halfling.Developer.Profiling
{
    /// <summary>
    /// A profiler to aid in identifying slow sections of code.
    /// </summary>
    public static class Profiler
    {
        /// <summary>
        /// Obtains profiling information from the last frame.
        /// </summary>
        /// <param name="samples">
        /// Queue of <see cref="Sample"/> objects to which the last frame's profiling information is appended.
        /// </param>
        /// <param name="totalFrameTime">Parameter to write total time for the frame to, once it is known.</param>
        public static void GetLastFrameProfilingInfo(Queue<Sample> samples, out TimeSpan totalFrameTime)
        {
            if (samples == null)
            {
                throw new ArgumentNullException(nameof(samples));
            }

            for (int i = 0; i < _prevFrameSamples.Count; ++i)
            {
                samples.Enqueue(_prevFrameSamples[i]);
            }

            totalFrameTime = _totalPrevFrameTime;
        }

        /// <summary>
        /// Begins the profiling of a new frame.
        /// </summary>
        /// <exception cref="InvalidOperationException">A frame has already begun and not been ended.</exception>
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

        /// <summary>
        /// Signals the end of a profiling frame.
        /// Values obtainable by <see cref="GetLastFrameProfilingInfo"/> should never be obtained until this method is called at least once.
        /// </summary>
        /// <exception cref="InvalidOperationException">A frame has not begun.</exception>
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

            // Swap the lists.
            var temp = _currentSamples;
            _currentSamples = _prevFrameSamples;
            _prevFrameSamples = temp;
            _currentSamples.Clear();

            _frameStarted = false;
        }

        /// <summary>
        /// Signals the start of a sample sub-region.
        /// </summary>
        /// <param name="name">Name of the sample region to be sampled.</param>
        /// <param name="color">Optional color of the sample.</param>
        [Conditional("PROFILER")]
        public static void BeginSample(string name, Color color = default)
        {
            if (!_stopwatch.IsRunning)
            {
                return;
            }
            _stopwatch.Stop();
            try
            {
                if (name == null)
                {
                    throw new ArgumentNullException(nameof(name));
                }

                if (color == Color.Zero)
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

                var parent = _sampleStack.Count > 0 ? _sampleStack.Peek() : null;
                var sample = new Sample(parent, _stopwatch.Elapsed, name, color);
                _sampleStack.Push(sample);

                _currentSamples.Add(sample);
            }
            finally
            {
                _stopwatch.Start();
            }
        }

        /// <summary>
        /// Signals the end of the last sample region to be started.
        /// </summary>
        /// <exception cref="InvalidOperationException">Too many calls to EndSample().</exception>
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

        /// <summary>
        /// Pauses profiling.
        /// </summary>
        [Conditional("PROFILER")]
        public static void PauseProfiling()
        {
            _stopwatch.Stop();
        }

        /// <summary>
        /// Resumes profiling, or begins profiling if not paused.
        /// </summary>
        [Conditional("PROFILER")]
        public static void ResumeProfiling()
        {
            _stopwatch.Start();
        }

        private static Stopwatch _stopwatch = new Stopwatch();

        private static List<Sample> _currentSamples = new List<Sample>();
        private static List<Sample> _prevFrameSamples = new List<Sample>();
        private static Stack<Sample> _sampleStack = new Stack<Sample>();

        private static bool _frameStarted;
        private static TimeSpan _totalPrevFrameTime;
    }
}
