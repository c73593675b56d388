// Stand-in for Tmds.MDns's ServiceBrowser: browses one mDNS service type; the queries and answers go through the served Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Makaretu.Dns;

namespace Tmds.MDns
{
    public class QueryParameters
    {
        // How many queries the browser sends after it starts, one a second.
        public int Robustness { get; set; } = 2;
    }

    public class ServiceBrowser
    {
        private class Entry
        {
            public DomainName Name;
            public ServiceAnnouncement Announcement;
            public DomainName Target;
            public bool IsAdded;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<DomainName, Entry> _entries = new Dictionary<DomainName, Entry>();
        private MulticastService _mdns;
        private Timer _queryTimer;
        private int _queryCount;
        private DomainName _serviceName;
        private string _serviceType;
        private SynchronizationContext _context;

        public QueryParameters QueryParameters { get; } = new QueryParameters();

        public event EventHandler<ServiceAnnouncementEventArgs> ServiceAdded;
        public event EventHandler<ServiceAnnouncementEventArgs> ServiceRemoved;
        public event EventHandler<ServiceAnnouncementEventArgs> ServiceChanged;

        public void StartBrowse(string serviceType, bool useSynchronizationContext = true)
        {
            _serviceType = serviceType;
            _serviceName = new DomainName(serviceType + ".local");
            _context = useSynchronizationContext ? SynchronizationContext.Current : null;
            _mdns = new MulticastService();
            _mdns.AnswerReceived += OnAnswerReceived;
            _mdns.Start();
            _queryCount = 0;
            _queryTimer = new Timer(OnQueryTimer, null, 0, 1000);
        }

        public void StopBrowse()
        {
            _queryTimer?.Dispose();
            _queryTimer = null;
            if (_mdns != null)
            {
                _mdns.AnswerReceived -= OnAnswerReceived;
                _mdns.Stop();
                _mdns.Dispose();
                _mdns = null;
            }
            lock (_lock)
            {
                _entries.Clear();
            }
        }

        private void OnQueryTimer(object state)
        {
            if (_queryCount++ < QueryParameters.Robustness)
            {
                SendQuery(_serviceName, DnsType.PTR);
            }
            else
            {
                _queryTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void SendQuery(DomainName name, DnsType type)
        {
            try
            {
                _mdns?.SendQuery(name, DnsClass.IN, type);
            }
            catch (Exception)
            {
            }
        }

        private void OnAnswerReceived(object sender, MessageEventArgs e)
        {
            List<ResourceRecord> records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
            List<Action> raised = new List<Action>();
            lock (_lock)
            {
                HashSet<Entry> touched = new HashSet<Entry>();
                foreach (PTRRecord ptr in records.OfType<PTRRecord>().Where(r => r.Name == _serviceName))
                {
                    Entry entry;
                    _entries.TryGetValue(ptr.DomainName, out entry);
                    if (ptr.TTL == TimeSpan.Zero)
                    {
                        if (entry != null)
                        {
                            _entries.Remove(ptr.DomainName);
                            touched.Remove(entry);
                            if (entry.IsAdded)
                            {
                                raised.Add(() => Raise(ServiceRemoved, entry.Announcement));
                            }
                        }
                        continue;
                    }
                    if (entry == null)
                    {
                        entry = new Entry { Name = ptr.DomainName, Announcement = new ServiceAnnouncement { Instance = ptr.DomainName.Labels[0], Type = _serviceType } };
                        _entries.Add(ptr.DomainName, entry);
                        touched.Add(entry);
                    }
                }

                foreach (Entry entry in _entries.Values)
                {
                    ServiceAnnouncement announcement = entry.Announcement;
                    bool changed = false;
                    SRVRecord srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == entry.Name);
                    if (srv != null && (srv.Port != announcement.Port || srv.Target != entry.Target))
                    {
                        entry.Target = srv.Target;
                        announcement.Port = srv.Port;
                        announcement.Hostname = srv.Target.ToString();
                        announcement.Addresses = new List<IPAddress>();
                        changed = true;
                    }
                    TXTRecord txt = records.OfType<TXTRecord>().FirstOrDefault(r => r.Name == entry.Name);
                    if (txt != null && !txt.Strings.SequenceEqual(announcement.Txt))
                    {
                        announcement.Txt = new List<string>(txt.Strings);
                        changed = true;
                    }
                    foreach (ARecord address in records.OfType<ARecord>().Where(r => entry.Target != null && r.Name == entry.Target))
                    {
                        if (!announcement.Addresses.Contains(address.Address))
                        {
                            announcement.Addresses.Add(address.Address);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        // Tmds.MDns sets NetworkInterface to the interface the answer arrived on;
                        // this stub guesses it from the sender's IPv4 subnet and otherwise takes
                        // the first interface that is up, so it can name a different interface.
                        announcement.NetworkInterface = FindNetworkInterface(e.RemoteEndPoint.Address);
                        touched.Add(entry);
                    }
                }

                foreach (Entry entry in touched)
                {
                    if (entry.Target == null)
                    {
                        SendQuery(entry.Name, DnsType.ANY);
                    }
                    else if (entry.Announcement.Addresses.Count == 0)
                    {
                        SendQuery(entry.Target, DnsType.A);
                    }
                    else
                    {
                        EventHandler<ServiceAnnouncementEventArgs> handler = entry.IsAdded ? ServiceChanged : ServiceAdded;
                        raised.Add(() => Raise(handler, entry.Announcement));
                        entry.IsAdded = true;
                    }
                }
            }

            foreach (Action raise in raised)
            {
                raise();
            }
        }

        private void Raise(EventHandler<ServiceAnnouncementEventArgs> handler, ServiceAnnouncement announcement)
        {
            if (handler == null)
            {
                return;
            }
            ServiceAnnouncementEventArgs args = new ServiceAnnouncementEventArgs(announcement);
            if (_context != null)
            {
                _context.Post(_ => handler(this, args), null);
            }
            else
            {
                handler(this, args);
            }
        }

        // The interface whose IPv4 subnet holds the sender, else the first one that is up.
        private static NetworkInterface FindNetworkInterface(IPAddress remote)
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in interfaces)
            {
                foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && remote.AddressFamily == AddressFamily.InterNetwork && unicast.IPv4Mask != null)
                    {
                        uint mask = BitConverter.ToUInt32(unicast.IPv4Mask.GetAddressBytes(), 0);
                        if ((BitConverter.ToUInt32(unicast.Address.GetAddressBytes(), 0) & mask) == (BitConverter.ToUInt32(remote.GetAddressBytes(), 0) & mask))
                        {
                            return networkInterface;
                        }
                    }
                }
            }
            return interfaces.FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up) ?? interfaces.FirstOrDefault();
        }
    }
}
