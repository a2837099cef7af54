using System;
using System.Linq;
using System.Text;

namespace Halfling.Application
{
    /// <summary>
    /// Used to bubble debug text through app state stacks.
    /// </summary>
    public partial class DebugTextEventArgs : EventArgs
    {
        #region Public Methods

        /// <summary>
        /// Sequentially appends to debug text.
        /// </summary>
        public void AppendDebugText(string text) { _sb.Append(text); }

        /// <summary>
        /// Collects this event's debug text.
        /// </summary>
        public string GetDebugText() { return _sb.ToString(); }

        #endregion Public Methods

        #region Public Constructors

        public DebugTextEventArgs()
        {
            _sb = new StringBuilder();
        }

        #endregion Public Constructors
    }
}
