/*
 * Opens a WLAN client handle, registers a callback for ACM notifications and hands out one
 * WlanInterface wrapper per interface GUID. Each read of Interfaces enumerates the adapters again
 * but reuses the wrapper cached in _interfaces, so callers keep the same objects and their event
 * subscriptions. The callback routes each notification by GUID to a cached wrapper, so an adapter
 * gets events only after Interfaces has been read at least once. A wrapper reads its state and
 * current connection through WlanQueryInterface on the client's handle, and finds its .NET
 * NetworkInterface by the same GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace com.dormetro.windows.WirelessKit
{
    /// <summary>
    /// The WLAN interfaces of this machine, over wlanapi.dll. Where the WLAN API is absent the client has no interfaces.
    /// </summary>
    public class ICWlanClient
    {
        public delegate void WlanConnectionNotificationEventHandler(ICWirelessInterop.WlanNotificationData notifyData, ICWirelessInterop.WlanConnectionNotificationData connNotifyData);

        /// <summary>
        /// Stays IntPtr.Zero when wlanapi.dll or one of its entry points cannot be loaded, and
        /// Interfaces then returns an empty array.
        /// </summary>
        private readonly IntPtr _clientHandle;
        /// <summary>
        /// Held in a field so the delegate handed to native code is not garbage collected while the
        /// WLAN API can still call it.
        /// </summary>
        private readonly ICWirelessInterop.WlanNotificationCallbackDelegate _notificationCallback;
        /// <summary>
        /// Interfaces and the notification callback share this dictionary under a lock on itself.
        /// Entries are only ever added, so a wrapper outlives its adapter.
        /// </summary>
        private readonly Dictionary<Guid, WlanInterface> _interfaces = new Dictionary<Guid, WlanInterface>();

        public ICWlanClient()
        {
            try
            {
                uint negotiatedVersion;
                uint previousSource;
                if (ICWirelessInterop.WlanOpenHandle(ICWirelessInterop.WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero, out negotiatedVersion, out _clientHandle) == 0)
                {
                    _notificationCallback = OnWlanNotification;
                    ICWirelessInterop.WlanRegisterNotification(_clientHandle, ICWirelessInterop.WLAN_NOTIFICATION_SOURCE_ACM, false, _notificationCallback, IntPtr.Zero, IntPtr.Zero, out previousSource);
                }
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        public WlanInterface[] Interfaces
        {
            get
            {
                if (_clientHandle == IntPtr.Zero)
                {
                    return new WlanInterface[0];
                }
                IntPtr list;
                // A failed enumeration also gives an empty array rather than null.
                if (ICWirelessInterop.WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out list) != 0)
                {
                    return new WlanInterface[0];
                }
                try
                {
                    // The list begins with two 32-bit fields, the item count first, so item i lies
                    // at list + 8 + i × size. For example, item 2 is at offset 8 + 2 × size.
                    int count = Marshal.ReadInt32(list);
                    int size = Marshal.SizeOf(typeof(ICWirelessInterop.WlanInterfaceInfo));
                    WlanInterface[] result = new WlanInterface[count];
                    lock (_interfaces)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            ICWirelessInterop.WlanInterfaceInfo info = (ICWirelessInterop.WlanInterfaceInfo)Marshal.PtrToStructure(
                                new IntPtr(list.ToInt64() + 8 + i * size), typeof(ICWirelessInterop.WlanInterfaceInfo));
                            WlanInterface wlanInterface;
                            // Reusing the cached wrapper keeps the handlers already attached to
                            // its WlanConnectionNotification event.
                            if (!_interfaces.TryGetValue(info.interfaceGuid, out wlanInterface))
                            {
                                wlanInterface = new WlanInterface(this, info.interfaceGuid);
                                _interfaces[info.interfaceGuid] = wlanInterface;
                            }
                            result[i] = wlanInterface;
                        }
                    }
                    return result;
                }
                finally
                {
                    // PtrToStructure has copied each item, so the native list can be freed even
                    // when the loop throws.
                    ICWirelessInterop.WlanFreeMemory(list);
                }
            }
        }

        private void OnWlanNotification(ref ICWirelessInterop.WlanNotificationData notifyData, IntPtr context)
        {
            // Drops other sources, codes that WlanNotificationCodeAcm does not define, and
            // notifications without data.
            if (notifyData.notificationSource != ICWirelessInterop.WLAN_NOTIFICATION_SOURCE_ACM
                || !Enum.IsDefined(typeof(ICWirelessInterop.WlanNotificationCodeAcm), notifyData.notificationCode)
                || notifyData.dataPtr == IntPtr.Zero)
            {
                return;
            }
            WlanInterface wlanInterface;
            lock (_interfaces)
            {
                // Only the lookup is locked. Handlers run outside the lock, so a slow handler does
                // not block Interfaces.
                _interfaces.TryGetValue(notifyData.interfaceGuid, out wlanInterface);
            }
            // Adapters not yet seen through Interfaces are not in the cache, so their
            // notifications are dropped.
            if (wlanInterface != null)
            {
                ICWirelessInterop.WlanConnectionNotificationData connNotifyData = (ICWirelessInterop.WlanConnectionNotificationData)Marshal.PtrToStructure(
                    notifyData.dataPtr, typeof(ICWirelessInterop.WlanConnectionNotificationData));
                wlanInterface.OnWlanConnectionNotification(notifyData, connNotifyData);
            }
        }

        public class WlanInterface
        {
            private readonly ICWlanClient _client;
            /// <summary>
            /// Not readonly because Query passes it by ref, which C# does not allow for a readonly
            /// field outside a constructor.
            /// </summary>
            private Guid _interfaceGuid;

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            internal WlanInterface(ICWlanClient client, Guid interfaceGuid)
            {
                _client = client;
                _interfaceGuid = interfaceGuid;
            }

            public ICWirelessInterop.WlanInterfaceState InterfaceState
            {
                get
                {
                    IntPtr data;
                    if (!Query(ICWirelessInterop.WlanIntfOpcode.InterfaceState, out data))
                    {
                        // Any query failure reads as NotReady.
                        return ICWirelessInterop.WlanInterfaceState.NotReady;
                    }
                    try
                    {
                        return (ICWirelessInterop.WlanInterfaceState)Marshal.ReadInt32(data);
                    }
                    finally
                    {
                        ICWirelessInterop.WlanFreeMemory(data);
                    }
                }
            }

            public ICWirelessInterop.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    IntPtr data;
                    if (!Query(ICWirelessInterop.WlanIntfOpcode.CurrentConnection, out data))
                    {
                        // A failed query gives a default struct with zero and null fields.
                        return new ICWirelessInterop.WlanConnectionAttributes();
                    }
                    try
                    {
                        return (ICWirelessInterop.WlanConnectionAttributes)Marshal.PtrToStructure(data, typeof(ICWirelessInterop.WlanConnectionAttributes));
                    }
                    finally
                    {
                        ICWirelessInterop.WlanFreeMemory(data);
                    }
                }
            }

            public NetworkInterface NetworkInterface
            {
                get
                {
                    // The "B" format gives the GUID in braces to compare with NetworkInterface.Id.
                    // The compare ignores letter case, and no match gives null.
                    string id = _interfaceGuid.ToString("B");
                    return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => string.Equals(n.Id, id, StringComparison.OrdinalIgnoreCase));
                }
            }

            internal void OnWlanConnectionNotification(ICWirelessInterop.WlanNotificationData notifyData, ICWirelessInterop.WlanConnectionNotificationData connNotifyData)
            {
                WlanConnectionNotification?.Invoke(notifyData, connNotifyData);
            }

            private bool Query(ICWirelessInterop.WlanIntfOpcode opCode, out IntPtr data)
            {
                int dataSize;
                int valueType;
                // 0 means success. The caller then owns data and frees it with WlanFreeMemory, as
                // both properties do in finally. The size and type outputs are ignored.
                return ICWirelessInterop.WlanQueryInterface(_client._clientHandle, ref _interfaceGuid, opCode, IntPtr.Zero, out dataSize, out data, out valueType) == 0;
            }
        }
    }
}
