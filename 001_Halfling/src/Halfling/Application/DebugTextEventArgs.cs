/*
 * Collects debug text from event handlers into one StringBuilder. GetDebugText returns all
 * appended text in call order, with no separators added.
 */
using System.Text;

namespace Halfling.Application
{
    public class DebugTextEventArgs : System.EventArgs
    {
        private readonly StringBuilder _sb = new StringBuilder();

        public void AppendDebugText(string text)
        {
            _sb.Append(text);
        }

        public string GetDebugText()
        {
            return _sb.ToString();
        }
    }
}
