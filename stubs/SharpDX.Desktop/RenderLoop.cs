// Stand-in for SharpDX.Desktop 4.0.1 (SharpDX.Windows.RenderLoop), which no registry serves.
// Pumps the WinForms message queue once per frame and ends when the control is closed.
using System;
using System.Windows.Forms;

namespace SharpDX.Windows
{
	public class RenderLoop : IDisposable
	{
		private Control _control;
		private bool _isControlAlive;

		public RenderLoop(Control control)
		{
			_control = control ?? throw new ArgumentNullException(nameof(control));
			_isControlAlive = !control.IsDisposed;
			_control.Disposed += OnControlDisposed;
		}

		public bool NextFrame()
		{
			if (_isControlAlive)
			{
				Application.DoEvents();
			}
			return _isControlAlive && _control != null && !_control.IsDisposed;
		}

		public void Dispose()
		{
			if (_control != null)
			{
				_control.Disposed -= OnControlDisposed;
				_control = null;
			}
			_isControlAlive = false;
		}

		private void OnControlDisposed(object sender, EventArgs e)
		{
			_isControlAlive = false;
		}
	}
}
