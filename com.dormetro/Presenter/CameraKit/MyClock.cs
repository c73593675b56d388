/*
 * Holds two static DirectShow reference clocks, each a separate SystemClock created when the class
 * first initializes.
 */
using DirectShowLib;

namespace com.dormetro.Presenter.CameraKit
{
    public class MyClock
    {
        public MyClock()
        {
        }
        public static IReferenceClock refClock = (IReferenceClock)new SystemClock();
        public static IReferenceClock refClock2 = (IReferenceClock)new SystemClock();
    }
}
