using System.Windows.Forms;

namespace ezCapture.Service.KeyHook
{
    /// <summary>
    /// Handlers registered with HookHost.Subscribe(). They run on the hook thread, receive every event
    /// until Dispose, and must send UI work through HookHost.InvokeOnUi.
    /// </summary>
    public class HookSubscription : IDisposable
    {
        internal EventHandler<KeyEventArgs> KeyDown { get; private set; }
        internal EventHandler<KeyEventArgs> KeyUp { get; private set; }
        internal EventHandler<MouseHookEventArgs> MouseMove { get; private set; }
        internal EventHandler<MouseHookEventArgs> MouseDown { get; private set; }
        internal EventHandler<MouseHookEventArgs> MouseUp { get; private set; }

        #region Registration

        public HookSubscription OnKeyDown(EventHandler<KeyEventArgs> handler)
        {
            KeyDown += handler;
            return this;
        }

        public HookSubscription OnKeyUp(EventHandler<KeyEventArgs> handler)
        {
            KeyUp += handler;
            return this;
        }

        public HookSubscription OnMouseMove(EventHandler<MouseHookEventArgs> handler)
        {
            MouseMove += handler;
            return this;
        }

        public HookSubscription OnMouseDown(EventHandler<MouseHookEventArgs> handler)
        {
            MouseDown += handler;
            return this;
        }

        public HookSubscription OnMouseUp(EventHandler<MouseHookEventArgs> handler)
        {
            MouseUp += handler;
            return this;
        }

        #endregion

        public void Dispose()
        {
            HookHost.Unsubscribe(this);
        }
    }
}
