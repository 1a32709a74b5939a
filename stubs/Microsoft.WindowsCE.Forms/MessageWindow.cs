// Stand-in for Microsoft.WindowsCE.Forms (MessageWindow, Message): Windows CE's message window, the tray icon's
// callback target (src/NotifyIcon.cs). There is no CE message queue here, so WndProc is only called if someone calls it.
using System;
using System.Threading;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
    }

    public class MessageWindow
    {
        private static int lastHandle = 0x10000;
        private readonly IntPtr hwnd;

        public MessageWindow()
        {
            hwnd = new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        // A harmless non-zero handle, unique per window; nothing is behind it.
        public IntPtr Hwnd
        {
            get { return hwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }
    }
}
