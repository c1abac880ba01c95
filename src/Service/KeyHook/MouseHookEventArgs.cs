using System.Windows.Forms;

namespace ezCapture.Service.KeyHook
{
    /// <summary>
    /// One low-level mouse event in screen pixels. A handler that sets Handled keeps the event from
    /// reaching any other window.
    /// </summary>
    public class MouseHookEventArgs : EventArgs
    {
        public int X { get; }
        public int Y { get; }
        public MouseButtons Button { get; }
        public bool Handled { get; set; }

        public MouseHookEventArgs(int x, int y, MouseButtons button)
        {
            X = x;
            Y = y;
            Button = button;
        }
    }
}
