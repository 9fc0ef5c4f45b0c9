/*
 * Lets other code attach one general refresh handler and one per-property effect refresh handler.
 * RefreshSubWindow later posts calls to these handlers on the UI thread. Registering again
 * replaces the earlier handler, and unregistering sets the slot to null, so later refreshes are
 * skipped.
 */
using System.Timers;
using System.Windows.Forms;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using static ElmeZa.UI.Driver.HIDSDK;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        public void RegisterEventRefresh(FuncPtrRefresh fnPtr)
        {
            FnPtrRefresh = new FuncPtrRefresh(fnPtr);
        }

        public void UnregisterEventRefresh()
        {
            FnPtrRefresh = null;
        }

        public void RegisterEventRefreshEffect(FuncPtrRefreshEffect fnPtr)
        {
            FnPtrRefreshEffect = new FuncPtrRefreshEffect(fnPtr);
        }

        public void UnregisterEventRefreshEffect()
        {
            FnPtrRefreshEffect = null;
        }

        public delegate void FuncPtrRefresh();
        public delegate void FuncPtrRefreshEffect(string prop);
    }
}
