/*
 * Keeps one copy of a WPF app running per machine, working directory and name. The first instance
 * creates a named event and waits on it. A later instance signals that event and exits, which
 * makes the first instance bring its main window to the front.
 */
using System.Threading;
using System.Windows;

namespace com.dormetro.windows.AppKit
{
    public class ICWpfSingleApplication
    {
        public static void RegistryApplication(string name, Application app)
        {
            EventWaitHandle hnd = null;
            var machine = System.Environment.MachineName;
            // Backslash is reserved in kernel object names, so it is replaced.
            var dir = System.Environment.CurrentDirectory.Replace('\\', '-');
            var unique_string = machine + "-" + dir + "-" + name;
            var isFirstInstance = false;
            try
            {
#pragma warning disable RECS0026 // Possible unassigned object created by 'new'
                hnd = EventWaitHandle.OpenExisting(unique_string);
#pragma warning restore RECS0026 // Possible unassigned object created by 'new'
            }
            catch
            {
                isFirstInstance = true;
            }

            if (isFirstInstance)
            {
                hnd = new EventWaitHandle(false, EventResetMode.AutoReset, unique_string);
                // The wait has no timeout and is not single-use, so every later launch activates
                // the window again; the callback runs on a pool thread and goes through the app's
                // Dispatcher.
                ThreadPool.RegisterWaitForSingleObject(hnd, WaitOrTimerCallback, app, -1, false);
                hnd.Close();
                return;
            }

            hnd.Set();
            // The second instance ends here after waking the first.
            System.Environment.Exit(0);
        }

        private static void WaitOrTimerCallback(object state, bool timedOut)
        {
            (state as Application).Dispatcher.BeginInvoke(new activate(() =>
            {
                Application.Current.MainWindow.Activate();
            }), null);
        }

        private delegate void activate();
    }
}
