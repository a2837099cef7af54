using System;
using System.Collections.Generic;
using System.ComponentModel;
using Halfling.Developer.Profiling;
using Halfling.Gui.Components.Rects;
using Halfling.Graphics;
using Halfling.Geometry;

namespace Halfling.Windows
{
	public abstract partial class Window : IDisposable, IRectProvider
	{
		#region Events

		/// <summary>
		/// Invoked when the size of the client window or mode is changed.
		/// </summary>
		public event EventHandler<EventArgs> ResizedOrModeChanged;
		/// <summary>
		/// Invoked when the window is minimized.
		/// </summary>
		public event EventHandler<EventArgs> Minimized;
		/// <summary>
		/// Invoked when the window is restored to non-minimized state.
		/// </summary>
		public event EventHandler<EventArgs> Restored;
		/// <summary>
		/// Invoked when the window is being closed.
		/// </summary>
		public event EventHandler<CancelEventArgs> Closing;
		/// <summary>
		/// Invoked when the window has been closed.
		/// </summary>
		public event EventHandler<EventArgs> Closed;
		/// <summary>
		/// Invoked when the window has gained keyboard focus.
		/// </summary>
		public event EventHandler<EventArgs> Activated;
		/// <summary>
		/// Invoked when the window loses keyboard focus.
		/// </summary>
		public event EventHandler<EventArgs> Deactivated;
		/// <summary>
		/// Invoked when data is dragged in to the window.
		/// </summary>
		public event EventHandler<DragEventArgs> DragEnter;
		/// <summary>
		/// Invoked when data is dragged over the window.
		/// </summary>
		public event EventHandler<DragEventArgs> DragOver;
		/// <summary>
		/// Invoked when data is dropped on the window.
		/// </summary>
		public event EventHandler<DragEventArgs> DragDrop;
		/// <summary>
		/// Invoked when data is dragged out of the window.
		/// </summary>
		public event EventHandler<EventArgs> DragLeave;

		#region IRectProvider Events

		event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
		{
			add{_rectProvider.ScreenRectChanged += value;}
			remove{_rectProvider.ScreenRectChanged -= value;}
		}
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
		{
			add{_rectProvider.ScreenRectLocationChanged += value;}
			remove{_rectProvider.ScreenRectLocationChanged -= value;}
		}
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
		{
			add{_rectProvider.ScreenRectSizeChanged += value;}
			remove{_rectProvider.ScreenRectSizeChanged -= value;}
		}

		#endregion

		#endregion

		#region IRectProvider Implementation

		/// <summary>
		/// The rect that describes the bounding area of the window.
		/// </summary>
		Rect IRectProvider.ScreenRect
		{
			get{return _rectProvider.ScreenRect;}
		}

		#endregion

		#region Constructor

		protected Window()
		{
			_rectProvider = new SimpleRectProvider(Rect.Zero, this);

			this.ResizedOrModeChanged += (a, b) =>
			{
				_rectProvider.ScreenRect = new Rect(Vector2D.Zero, (Vector2D) Size);
			};
		}

		#endregion

		#region Methods

		public virtual void RunGameLoop(string[] args, IEnumerable<ApplicationMainIterationResult> iterator)
		{
			if (iterator == null)
				throw new ArgumentNullException(nameof(iterator));

			var timer = new Timing.HighResClock();
			var blockTime = 0f; // Time remaining that we cannot switch back to the application.
			foreach (var result in iterator)
			{
				timer.Poll();
				var deltatime = FpsLimit > 0f ? 1f / FpsLimit : 0f; // Time to block thread.

				// Update our block time by the time required to achieve our target framerate.
				// If the block time has become negative (time remaining to block), we simply
				// set it to 0. Regardless, we update out block time by the time required to
				// achieve our target framerate.
				blockTime += Mathx.Max(deltatime - (float) timer.DeltaTime, 0f);

				// While there is still some block time left, check to see if we can exit
				// our block loop.
				while (blockTime > 0f)
				{
					System.Threading.Thread.Sleep(1);
					timer.Poll();

					// Block time is negative if we're shooting over our target framerate (Bad thing).
					blockTime = blockTime - (float) timer.DeltaTime;
				}

				Profiler.BeginSample("Handle Window Events");
				this.HandleEvents();
				Profiler.EndSample();
			}

			timer.Dispose();
		}

		void IDisposable.Dispose()
		{
			this.Close();
		}

		public ScreenMode[] GetMonitorScreenModes()
		{
			return this.GetMonitorScreenModes(this.MonitorIndex);
		}

		public IntRect GetMonitorDesktopBounds()
		{
			return this.GetMonitorDesktopBounds(this.MonitorIndex);
		}

		/// <summary>
		/// Call from a platform specific window initialization.
		/// </summary>
		protected void AfterWindowCreated()
		{
			_rectProvider.ScreenRect = new Rect(Vector2D.Zero, (Vector2D) Size);
		}

		/// <summary>
		/// Handles events (e.g. Windows Message Pumping, libxcb event loop) for this window.
		/// </summary>
		protected virtual void HandleEvents()
		{
		}

		/// <summary>
		/// Raises the <see cref="ResizedOrModeChanged"/> event.
		/// </summary>
		protected void InvokeResizedOrModeChanged()
		{
			ResizedOrModeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="Minimized"/> event.
		/// </summary>
		protected void InvokeMinimized()
		{
			Minimized?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="Restored"/> event.
		/// </summary>
		protected void InvokeRestored()
		{
			Restored?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="Closing"/> event.
		/// </summary>
		/// <returns>True to cancel the event, false to allow processing to continue.</returns>
		protected bool InvokeClosing()
		{
			if (this.Closing != null)
			{
				var args = new CancelEventArgs(false);
				this.Closing(this, args);
				return args.Cancel;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Raises the <see cref="Closed"/> event.
		/// </summary>
		protected void InvokeClosed()
		{
			Closed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="Activated"/> event.
		/// </summary>
		protected void InvokeActivated()
		{
			Activated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="Deactivated"/> event.
		/// </summary>
		protected void InvokeDeactivated()
		{
			Deactivated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Invokes the <see cref="DragEnter"/> event.
		/// </summary>
		/// <param name="text">The text the DragEnter event should move.</param>
		/// <param name="accept">Whether or not the DragEnter event can accept the text.</param>
		protected void InvokeDragEnter(string text, out bool accept)
		{
			if (this.DragEnter != null)
			{
				var e = new DragEventArgs(text);

				this.DragEnter(this, e);

				accept = e.Accept;
			}
			else
			{
				accept = false;
			}
		}

		/// <summary>
		/// Invokes the <see cref="DragOver"/> event.
		/// </summary>
		/// <param name="text">The text data of the event that occurred.</param>
		protected void InvokeDragOver(string text)
		{
			if (this.DragOver != null)
			{
				var e = new DragEventArgs(text);

				this.DragOver(this, e);
			}
		}

		/// <summary>
		/// Invokes the <see cref="DragDrop"/> event.
		/// </summary>
		/// <param name="text">The text data of the event that occurred.</param>
		protected void InvokeDragDrop(string text)
		{
			if (this.DragDrop != null)
			{
				var e = new DragEventArgs(text);

				this.DragDrop(this, e);
			}
		}

		/// <summary>
		/// Invokes the <see cref="DragLeave"/> event.
		/// </summary>
		protected void InvokeDragLeave()
		{
			if (this.DragLeave != null)
			{
				this.DragLeave(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
