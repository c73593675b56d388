// Stand-in for Tmds.MDns: one service instance found by the ServiceBrowser, and the event data that carries it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Tmds.MDns
{
    public class ServiceAnnouncement
    {
        public string Instance { get; internal set; }
        public string Type { get; internal set; }
        public string Hostname { get; internal set; }
        public ushort Port { get; internal set; }
        public IList<IPAddress> Addresses { get; internal set; } = new List<IPAddress>();
        public IList<string> Txt { get; internal set; } = new List<string>();
        public NetworkInterface NetworkInterface { get; internal set; }
    }

    public class ServiceAnnouncementEventArgs : EventArgs
    {
        public ServiceAnnouncementEventArgs(ServiceAnnouncement announcement)
        {
            Announcement = announcement;
        }

        public ServiceAnnouncement Announcement { get; }
    }
}
