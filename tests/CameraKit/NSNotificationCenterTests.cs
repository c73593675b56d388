using System.Collections.Generic;
using com.dormetro.windows.ToolKit;
using Xunit;

namespace com.dormetro.Tests.CameraKit
{
    // The center is not thread-safe: run beside the other tests that observe it, not at the same time.
    [Collection("DirectShow devices")]
    public class NSNotificationCenterTests
    {
        [Fact]
        public void DeliversToTheObserversOfANameUntilTheyAreRemoved()
        {
            List<string> received = new List<string>();
            NSNotificationCenter.NotificationObserver first = (name, sender, userInfo) => received.Add("first " + name + " " + userInfo);
            NSNotificationCenter.NotificationObserver second = (name, sender, userInfo) => received.Add("second " + name + " " + userInfo);
            NSNotificationCenter center = NSNotificationCenter.defaultCenter;
            center.addNotificationObserver("TestNotificationA", first);
            center.addNotificationObserver("TestNotificationA", second);
            center.addNotificationObserver("TestNotificationB", second);

            center.postNotification("TestNotificationA", this, 1);
            center.removeNotificationObserver("TestNotificationA", first);
            center.postNotification("TestNotificationA", this, 2);
            center.removeNotificationObserver("TestNotificationA", second);
            center.postNotification("TestNotificationA", this, 3);
            center.postNotification("TestNotificationB", this, 4);
            center.removeNotificationObserver("TestNotificationB", second);
            center.postNotification("TestNotificationB", this, 5);

            Assert.Equal(new[] { "first TestNotificationA 1", "second TestNotificationA 1", "second TestNotificationA 2", "second TestNotificationB 4" }, received);
        }
    }
}
