using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RalveTra
{
    /// <summary>
    /// The user32 calls of the window: the global hotkey, the single-instance message, window
    /// moves. Where user32 is absent (Mono on Linux) each returns quietly with its failure value.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Sent to the form's window procedure when the registered hotkey is pressed.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// The single hotkey of the window. RegisterHotKey and UnregisterHotKey must pass the same
        /// id.
        /// </summary>
        private const int HotKeyId = 0x4A54;
        private const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_SHIFT = 0x4;

        /// <summary>
        /// The message a second start sends the first; set by SetFirstInstanceHandle.
        /// </summary>
        public static int WM_FIRSTINSTANCE { get; private set; } = -1;

        private static class User32
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern int RegisterWindowMessage(string message);

            [DllImport("user32.dll")]
            internal static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint vk);

            [DllImport("user32.dll")]
            internal static extern bool UnregisterHotKey(IntPtr hWnd, int id);

            [DllImport("user32.dll")]
            internal static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr FindWindow(string className, string windowName);

            [DllImport("user32.dll")]
            internal static extern bool ReleaseCapture();

            [DllImport("user32.dll")]
            internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);

            [DllImport("user32.dll")]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);
        }

        /// <summary>
        /// Only a missing library or entry point turns into the absent value. Any other exception
        /// passes through. A call that runs but fails returns its own result.
        /// </summary>
        private static T Call<T>(Func<T> call, T absent)
        {
            try
            {
                return call();
            }
            catch (DllNotFoundException)
            {
                return absent;
            }
            catch (EntryPointNotFoundException)
            {
                return absent;
            }
        }

        /// <summary>
        /// Where it can't be registered it is -1, which no message is.
        /// </summary>
        public static void SetFirstInstanceHandle(string message) => WM_FIRSTINSTANCE = Call(() => User32.RegisterWindowMessage(message), -1);

        public static bool RegisterHotKey(Form form, Keys key)
        {
            // Keys packs the modifiers into high bits and the key code into the low ones. For
            // example, Control|Shift|F gives modifiers 0x6 and virtual key 0x46.
            var modifiers = ((key & Keys.Alt) != 0 ? MOD_ALT : 0) | ((key & Keys.Control) != 0 ? MOD_CONTROL : 0) | ((key & Keys.Shift) != 0 ? MOD_SHIFT : 0);
            // Reading form.Handle creates the window handle if it doesn't exist yet. WM_HOTKEY is
            // then sent to that handle.
            return Call(() => User32.RegisterHotKey(form.Handle, HotKeyId, modifiers, (uint)(key & Keys.KeyCode)), false);
        }

        public static bool UnregisterHotKey(Form form) => Call(() => User32.UnregisterHotKey(form.Handle, HotKeyId), false);

        public static bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam) => Call(() => User32.PostMessage(hWnd, msg, wParam, lParam), false);

        public static IntPtr FindWindow(string className, string windowName) => Call(() => User32.FindWindow(className, windowName), IntPtr.Zero);

        public static bool ReleaseCapture() => Call(User32.ReleaseCapture, false);

        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) => Call(() => User32.SendMessage(hWnd, msg, wParam, lParam), IntPtr.Zero);

        public static bool SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags) => Call(() => User32.SetWindowPos(hWnd, insertAfter, x, y, cx, cy, flags), false);

        public static bool SetForegroundWindow(IntPtr hWnd) => Call(() => User32.SetForegroundWindow(hWnd), false);
    }
}
