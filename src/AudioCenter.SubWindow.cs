/*
 * Holds the open modal sub-window, if any, and its two refresh handlers.
 */
using System.Windows.Controls;
using ElmeZa.UI.ControlWindow;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        private SubWindow subWindow = null;
        private FuncPtrRefresh FnPtrRefresh;
        private FuncPtrRefreshEffect FnPtrRefreshEffect;
    }
}
