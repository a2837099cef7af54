/*
 * Streams PCM data from a SoundStream instead of holding it all in memory. At construction up to
 * 176400 bytes from the start are copied into _initData, so buffer fills inside that range copy
 * from memory and only later bytes are read from the stream under a lock on it. Instances are kept
 * in a locked list exposed read-only. The sound registers a weak reference with the audio manager,
 * and disposal removes it and closes the stream when owned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Timing;
using SharpDX.DirectSound;
using SharpDX.Multimedia;
using SysObjectDisposedException = System.ObjectDisposedException;
using SysMath = System.Math;
using Math2 = Halfling.Mathx;

namespace Halfling.Audio
{
	internal class WDXStreamingSound : WDXSound
	{
		private readonly WDXAudioManager _aud;

		private readonly SoundStream _stream;

		private readonly bool _ownsStream;

		private readonly byte[] _initData;

		private readonly System.WeakReference<System.IDisposable> _weakReference;

		private readonly List<WDXStreamingSoundInstance> _instancesThreaded = new List<WDXStreamingSoundInstance>();

		private bool _disposed;

		public override IReadOnlyCollection<SoundInstance> Instances
		{
			get;
		}

		public override Time Duration
		{
			get
			{
				return _stream.Duration;
			}
		}

		/// <summary>
		/// Scratch arrays start at 44100 bytes and are swapped for larger ones when a request
		/// exceeds them. The silence array stays zero-filled because nothing writes into it.
		/// </summary>
		private byte[] _tempBuf = new byte[44100];

		private byte[] _silentBuf = new byte[44100];

		internal WDXStreamingSound(WDXAudioManager aud, SoundStream stream, AbsolutePath filepath, bool ownsStream)
			: base(filepath)
		{
			_aud = aud;
			_stream = stream;
			_ownsStream = ownsStream;
			Instances = _instancesThreaded.AsReadOnly();
			// Capped at the stream length, so a short stream is held entirely in memory.
			int initBufSize = SysMath.Min(176400, (int)_stream.Length);
			_initData = new byte[initBufSize];
			FillWithData(0, _initData, 0, initBufSize);
			// The manager tracks the sound through a weak reference, so the sound is not kept
			// alive by it.
			_weakReference = new System.WeakReference<System.IDisposable>(this);
			_aud.AddOwnedDisposable(_weakReference);
		}

		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// The stream is closed only on explicit disposal when owned, while the weak
				// reference is removed on either path.
				if (disposing && _ownsStream)
				{
					_stream.Close();
				}
				_aud.RemoveOwnedDisposable(_weakReference);
				_disposed = true;
			}
			base.Dispose(disposing);
		}

		internal override WDXSoundInstance Play(float volume, float speed, bool loop, WDXAudioGroup audioGroup)
		{
			if (_disposed)
			{
				throw new SysObjectDisposedException(GetType().FullName);
			}
			WDXStreamingSoundInstance retVal = new WDXStreamingSoundInstance(_aud, this, volume, speed, loop, audioGroup);
			lock (this._instancesThreaded)
			{
				_instancesThreaded.Add(retVal);
			}
			return retVal;
		}

		internal override void RemoveInstance(WDXSoundInstance instance)
		{
			lock (this._instancesThreaded)
			{
				_instancesThreaded.Remove((WDXStreamingSoundInstance)instance);
			}
		}

		internal void FillWithData(int pcmStart, SoundBuffer buf, int offset, int size)
		{
			if (buf == null)
			{
				throw new System.ArgumentNullException("buf");
			}
			if (pcmStart < _initData.Length)
			{
				// For example, with 176400 initial bytes, pcmStart 170000 and size 10000, 6400
				// bytes come from memory and the other 3600 are read from stream offset 176400
				// into buffer offset + 6400.
				int initSize = SysMath.Min(size, _initData.Length - pcmStart);
				buf.Write(_initData, pcmStart, initSize, offset, LockFlags.None);
				pcmStart += initSize;
				offset += initSize;
				size -= initSize;
			}
			if (size > 0)
			{
				// Holding _stream around the shared _tempBuf keeps another fill from reusing the
				// scratch array before this write finishes; the inner overload locks _stream
				// again, which is reentrant.
				lock (_stream)
				{
					lock (_tempBuf)
					{
						if (_tempBuf.Length < size)
						{
							_tempBuf = new byte[size];
						}
						FillWithData(pcmStart, _tempBuf, 0, size);
						buf.Write(_tempBuf, 0, size, offset, LockFlags.None);
					}
				}
			}
		}

		internal void FillWithData(int pcmStart, byte[] data, int offset, int size)
		{
			if (data == null)
			{
				throw new System.ArgumentNullException("data");
			}
			lock(this._stream)
			{
				_stream.Position = pcmStart;
				// Reads are capped at the bytes left, e.g. length 1000, pcmStart 900, size 200
				// reads 100 and leaves the rest of data untouched. The loop repeats because Read
				// may return fewer bytes than asked.
				int dataSizeLimit = SysMath.Min(size, (int)(_stream.Length - _stream.Position));
				int streamRead = 0;
				while (streamRead < dataSizeLimit)
				{
					streamRead += _stream.Read(data, streamRead, dataSizeLimit - streamRead);
				}
			}
		}

		internal void FillWithSilence(SoundBuffer buf, int offset, int size)
		{
			lock (_silentBuf)
			{
				if (_silentBuf.Length < size)
				{
					_silentBuf = new byte[size];
				}
				buf.Write(_silentBuf, 0, size, offset, LockFlags.None);
			}
		}

		internal int GetStreamSize()
		{
			return (int)_stream.Length;
		}

		internal int GetNormalFrequency()
		{
			return _stream.Frequency;
		}

		internal SoundBufferDescription GetBufDesc()
		{
			return WDXSound.GetBufDesc(_stream, 176400);
		}
	}
}
