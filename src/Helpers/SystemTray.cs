/*
 * Owns the tray icon and its two-item menu. Open and a double-click both raise
 * ResumeWindowRequested, and Exit raises CloseWindowRequested. The owner subscribes to these
 * events and must call Dispose to remove the icon.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ElmeZa.UI.Helpers
{
    /// <summary>
    /// The tray icon: Open (or a double-click) brings the window back, Exit closes the program.
    /// </summary>
    public class SystemTray : IDisposable
    {
        public event Action ResumeWindowRequested;
        public event Action CloseWindowRequested;

        private readonly NotifyIcon notifyIcon;

        public SystemTray()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            // With no subscriber, ?.Invoke makes a click do nothing.
            menu.Items.Add("Open", null, (s, e) => ResumeWindowRequested?.Invoke());
            menu.Items.Add("Exit", null, (s, e) => CloseWindowRequested?.Invoke());

            notifyIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product,
                ContextMenuStrip = menu,
                Visible = true,
            };
            notifyIcon.DoubleClick += (s, e) => ResumeWindowRequested?.Invoke();
        }

        public void Dispose()
        {
            // The icon is hidden before disposal, and the menu built in the constructor is
            // disposed along with it.
            notifyIcon.Visible = false;
            notifyIcon.ContextMenuStrip.Dispose();
            notifyIcon.Dispose();
        }
    }
}
