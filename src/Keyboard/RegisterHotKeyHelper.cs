/*
 * Binds a system-wide hotkey to a WPF window. RegisterHotKey registers the key and modifiers held
 * by the driver instance under the fixed ID. It also hooks the window's message loop, where
 * WndProc restores and activates the window when that hotkey's message arrives. UnregisterHotKey
 * removes the hook and the registration and should be called with the same handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.Keyboard
{
    /// <summary>
    /// Registers the user's hotkey with the window; pressing it brings the window back as the tray's
    /// Open does.
    /// </summary>
    public class RegisterHotKeyHelper
    {
        /// <summary>
        /// This is the Windows message posted when a registered hotkey is pressed.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// WM_HOTKEY carries this ID in wParam, and the hook reacts only to it.
        /// </summary>
        private const int HotKeyID = 0x9000;

        private HwndSource hwndSource;

        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        private static extern bool NativeRegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey")]
        private static extern bool NativeUnregisterHotKey(IntPtr hWnd, int id);

        public void RegisterHotKey(IntPtr hWnd)
        {
            DriverInstance driver = DriverInstance.getInstance();
            // The result is not checked. If the combination is already taken, no WM_HOTKEY arrives
            // and the hook added below stays idle.
            NativeRegisterHotKey(hWnd, HotKeyID, (uint)driver.hotKeyModifiers, (uint)driver.hotKeyVirtualKey);
            // FromHwnd gives null for a handle that no WPF HwndSource owns, so AddHook would then
            // throw.
            hwndSource = HwndSource.FromHwnd(hWnd);
            hwndSource.AddHook(WndProc);
        }

        public void UnregisterHotKey(IntPtr hWnd)
        {
            // The ?. lets this run even when RegisterHotKey was never called.
            hwndSource?.RemoveHook(WndProc);
            hwndSource = null;
            NativeUnregisterHotKey(hWnd, HotKeyID);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == HotKeyID && hwndSource.RootVisual is Window window)
            {
                // The window state is set back to Normal before Show, so a minimized window comes
                // back restored. Activate then brings it to the front.
                window.WindowState = WindowState.Normal;
                window.Show();
                window.Activate();
                handled = true;
            }
            // handled tells WPF that no other hook needs to see the message; the return value
            // itself is not used for WM_HOTKEY.
            return IntPtr.Zero;
        }
    }
}
