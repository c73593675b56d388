/*
 * Declares P/Invoke signatures, constants and struct layouts for the native WLAN client API. Enum
 * values and field order follow the native definitions, because the marshaler maps these structs
 * field by field onto native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace com.dormetro.windows.WirelessKit
{
    /// <summary>
    /// The parts of the Windows WLAN API (wlanapi.dll) that ICWlanClient uses.
    /// </summary>
    public static class ICWirelessInterop
    {
        /// <summary>
        /// Client version passed to WlanOpenHandle.
        /// </summary>
        public const uint WLAN_CLIENT_VERSION_VISTA = 2;
        /// <summary>
        /// Source of the auto-configuration events, passed to WlanRegisterNotification.
        /// </summary>
        public const uint WLAN_NOTIFICATION_SOURCE_ACM = 0x08;

        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        public enum WlanIntfOpcode
        {
            /// <summary>
            /// Opcodes for WlanQueryInterface; CurrentConnection returns a WlanConnectionAttributes
            /// record.
            /// </summary>
            InterfaceState = 6,
            CurrentConnection = 7
        }

        /// <summary>
        /// The ACM notifications whose data is a WlanConnectionNotificationData.
        /// </summary>
        public enum WlanNotificationCodeAcm
        {
            ConnectionStart = 9,
            ConnectionComplete = 10,
            ConnectionAttemptFail = 11,
            Disconnecting = 20,
            Disconnected = 21
        }

        /// <summary>
        /// notificationSource and notificationCode identify the event. dataPtr points to dataSize
        /// bytes whose layout depends on the code, and they are valid only during the callback.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanNotificationData
        {
            public uint notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int dataSize;
            public IntPtr dataPtr;
        }

        /// <summary>
        /// Maps only the leading connection mode and profile name of the native record, which is
        /// all PtrToStructure reads; each name is 256 UTF-16 characters inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionNotificationData
        {
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
        }

        /// <summary>
        /// One entry of the interface list; the entries follow the list's count and index header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public WlanInterfaceState isState;
        }

        /// <summary>
        /// The delegate passed in must stay referenced while it is registered, or the garbage
        /// collector can free it while native code still calls it. It is called on a service
        /// thread.
        /// </summary>
        public delegate void WlanNotificationCallbackDelegate(ref WlanNotificationData notificationData, IntPtr context);

        /// <summary>
        /// The int-returning functions give a Win32 error code, with 0 meaning success.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        /// <summary>
        /// The interface list and query results are allocated natively and must be released with
        /// WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        public static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanIntfOpcode opCode, IntPtr reserved, out int dataSize, out IntPtr data, out int opcodeValueType);

        [DllImport("wlanapi.dll")]
        public static extern int WlanRegisterNotification(IntPtr clientHandle, uint notifSource, bool ignoreDuplicate, WlanNotificationCallbackDelegate funcCallback, IntPtr callbackContext, IntPtr reserved, out uint prevNotifSource);

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr memory);
    }
}
