/*
 * Process-wide publish/subscribe hub held in a lazily created default instance. Observers register
 * delegates under a notification name in one name-to-multicast-delegate dictionary. Posting a name
 * calls every delegate registered for it synchronously on the posting thread, passing the sender
 * and a user-info object.
 */
using System;
using System.Collections.Generic;

namespace com.dormetro.windows.ToolKit {
    public class NSNotificationCenter {
        private static NSNotificationCenter m_DefaultCenter;
        private Dictionary<string, NotificationObserver> m_ObserverDictionary = new Dictionary<string, NotificationObserver>();

        private NSNotificationCenter() {

        }

        public static NSNotificationCenter defaultCenter {
            get {
                if (m_DefaultCenter == null) {
                    m_DefaultCenter = new NSNotificationCenter();
                }

                return m_DefaultCenter;
            }
        }

        public void addNotificationObserver(string notificationName, NotificationObserver observer) {
            if (m_ObserverDictionary.ContainsKey(notificationName)) {
                // Observers combine into one multicast delegate, so adding the same observer twice
                // makes it run twice per post.
                m_ObserverDictionary[notificationName] += observer;
            } else {
                m_ObserverDictionary[notificationName] = observer;
            }
        }

        public void removeNotificationObserver(string notificationName, NotificationObserver observer) {
            if (m_ObserverDictionary.ContainsKey(notificationName)) {
                NotificationObserver observers = m_ObserverDictionary[notificationName];
                observers -= observer;
                // Removing the last observer drops the name, so postNotification finds no key
                // rather than a null delegate.
                if (observers == null) {
                    m_ObserverDictionary.Remove(notificationName);
                } else {
                    m_ObserverDictionary[notificationName] = observers;
                }
            }
        }

        public void postNotification(string notificationName, Object sender, Object userInfo) {
            if (m_ObserverDictionary.ContainsKey(notificationName)) {
                // Observers run in registration order; one that throws stops the rest, and the
                // exception reaches the poster. Unknown names do nothing.
                m_ObserverDictionary[notificationName](notificationName, sender, userInfo);
            }
        }

        public delegate void NotificationObserver(string notificationName, Object sender, Object userInfo);

        public abstract class Notification {
            public const string LOGKIT = "LOGKIT";
        }
    }
}
