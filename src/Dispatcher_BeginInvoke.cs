/*
 * Runs an action on the WPF application's UI thread without blocking the caller: a thread-pool
 * item posts it to Application.Current.Dispatcher through a DispatcherSynchronizationContext.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace TorteDex
{
    public static class Dispatcher_BeginInvoke
    {
        public static void Make_Action(System.Action ACT)
        {
            ThreadPool.QueueUserWorkItem(ob =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(
                    dd =>
                    {
                        if (ACT != null) ACT();
                    }, null);
            });
        }
    }
}
