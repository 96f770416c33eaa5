// Stand-in for the MahApps.Metro library, which is not served here: only the one extension that
// 013's ListBoxBehavior calls, handing the action on to the object's WPF dispatcher.
namespace MahApps.Metro.Controls
{
    using System;
    using System.Windows.Threading;

    public static class DispatcherObjectExtensions
    {
        public static void BeginInvoke(this DispatcherObject dispatcherObject, Action invokeAction, DispatcherPriority priority)
        {
            dispatcherObject.Dispatcher.BeginInvoke(priority, invokeAction);
        }
    }
}
