/*
 * Gives a handle-only native window that turns a registered global hotkey and one caller-chosen
 * window message into events. Configure registers the hotkey on that handle, WndProc raises
 * HotkeyPressed or ActivationRequested, and Dispose unregisters the hotkey before destroying the
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LexiBridge
{
    public sealed class HotkeyWindow : NativeWindow, IDisposable
    {
        private const int HotkeyId = 0x4C42;
        private readonly int activationMessage;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr handle, int id, uint modifiers, uint key);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr handle, int id);

        public event EventHandler HotkeyPressed;
        public event EventHandler ActivationRequested;

        public HotkeyWindow(int activationMessage)
        {
            this.activationMessage = activationMessage;
            CreateHandle(new CreateParams { Caption = "LexiBridgeMessageWindow" });
        }

        public bool Configure(uint modifiers, Keys key)
        {
            UnregisterHotKey(Handle, HotkeyId);
            // 0x4000 is the Win32 no-repeat modifier, so holding the keys down raises one press;
            // false means the combination could not be registered.
            return RegisterHotKey(Handle, HotkeyId, modifiers | 0x4000u, (uint)key);
        }

        protected override void WndProc(ref Message message)
        {
            // 0x0312 is WM_HOTKEY, whose WParam carries the registered id.
            if (message.Msg == 0x0312 && message.WParam.ToInt32() == HotkeyId) { if (HotkeyPressed != null) HotkeyPressed(this, EventArgs.Empty); }
            else if (message.Msg == activationMessage && ActivationRequested != null) ActivationRequested(this, EventArgs.Empty);
            base.WndProc(ref message);
        }

        public void Dispose()
        {
            UnregisterHotKey(Handle, HotkeyId);
            DestroyHandle();
        }
    }
}
