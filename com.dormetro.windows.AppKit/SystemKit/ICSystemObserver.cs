using System.Runtime.InteropServices;

namespace com.dormetro.windows.SystemKit
{
    public class ICSystemObserver
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Resets the system and display idle timers, whichever thread calls; the system stays
        /// awake only as long as the caller repeats it (VLMainController every 10 s).
        /// </summary>
        public static void PreventSystemSleep(bool isPrevent)
        {
            if (isPrevent)
            {
                SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            }
        }
    }
}
