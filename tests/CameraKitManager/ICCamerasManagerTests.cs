/*
 * Checks that the camera manager turns plugged devices into camera objects of the right class,
 * names and orders them, and posts attach and detach notifications as devices come and go over USB
 * and mDNS. The constructor subscribes to DeviceAttached and DeviceDetached and collects each
 * posted camera; Dispose unsubscribes. RunManager runs each test's asserts between startMonitor
 * and stopMonitor. Private scan and mDNS handlers are invoked by reflection to mimic device
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using DirectShowLib;
using Tmds.MDns;
using Xunit;

namespace com.dormetro.Tests.CameraKitManager
{
    // The manager scans the devices that the DirectShowLib stand-in lists; mDNS and polling stay off, so nothing
    // reaches the network. Each test makes a new manager on its own thread, the thread it works on.
    [Collection("DirectShow devices")]
    public class ICCamerasManagerTests : DeviceTests
    {
        /// <summary>
        /// Set anew by RunManager for each test; CameraOf and the raise lambda read it only after
        /// that.
        /// </summary>
        private ICCamerasManager _manager;
        /// <summary>
        /// Cameras from DeviceAttached posts in post order, added by OnAttached whatever the
        /// sender.
        /// </summary>
        private readonly List<ICCamera> _attached = new List<ICCamera>();
        private readonly List<ICCamera> _detached = new List<ICCamera>();

        public ICCamerasManagerTests()
        {
            // Both switches are static, so they are set here before any manager starts and set
            // back to true in Dispose.
            ICCamerasManager.IsSupportedUPNP = false;
            ICCamerasManager.IsSupportPolling = false;
            NSNotificationCenter.defaultCenter.addNotificationObserver(ICCamerasManager.ICNotification.DeviceAttached, OnAttached);
            NSNotificationCenter.defaultCenter.addNotificationObserver(ICCamerasManager.ICNotification.DeviceDetached, OnDetached);
        }

        public override void Dispose()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver(ICCamerasManager.ICNotification.DeviceAttached, OnAttached);
            NSNotificationCenter.defaultCenter.removeNotificationObserver(ICCamerasManager.ICNotification.DeviceDetached, OnDetached);
            base.Dispose();
            ICCamerasManager.IsSupportedUPNP = true;
            ICCamerasManager.IsSupportPolling = true;
        }

        private void RunManager(Action test)
        {
            // Disposing first means the next sharedManager read gives this test its own manager,
            // so cameras from earlier tests don't carry over.
            ICCamerasManager.sharedManager.dispose();
            _manager = ICCamerasManager.sharedManager;
            try
            {
                // The asserts run right after startMonitor, so they need the first scan to have
                // finished by the time it returns.
                _manager.startMonitor();
                test();
            }
            finally
            {
                // Runs even when an assert throws, so the manager doesn't go on watching devices
                // into the next test.
                _manager.stopMonitor();
            }
        }

        private void OnAttached(string name, object sender, object userInfo)
        {
            // userInfo carries the camera; for any other object as yields null, which is stored as
            // null.
            _attached.Add(userInfo as ICCamera);
        }

        private void OnDetached(string name, object sender, object userInfo)
        {
            _detached.Add(userInfo as ICCamera);
        }

        private DsDevice AddDevice(string name, string vidPid)
        {
            return Plug(name, vidPid,
                new DsDevice.StreamFormat(MediaSubType.MJPG, 1920, 1080, 30),
                new DsDevice.StreamFormat(MediaSubType.MJPG, 640, 480, 30));
        }

        private ICCamera CameraOf(DsDevice device)
        {
            // Matches a camera whose UUID equals the device path: null when none has it, an
            // exception when two do.
            return _manager.cameras.SingleOrDefault(camera => camera.UUID == device.DevicePath);
        }

        [Fact]
        public void ScanAttachesTheModelClassOfEachDormetroDeviceUnderAUniqueName()
        {
            // Two devices with the same name and ids must still get distinct paths, or CameraOf
            // would throw for them.
            DsDevice p2v1 = AddDevice("DORMETRO Point 2 View", "vid_1778&pid_0204");
            DsDevice p2v2 = AddDevice("DORMETRO Point 2 View", "vid_1778&pid_0204");
            // The PID part is upper case here, and the model is expected to be recognised anyway.
            DsDevice v4ks = AddDevice("DORMETRO V4Ks", "vid_1778&PID_D008");
            DsDevice z4k = AddDevice("VC-Z4K", "vid_33f1&pid_1013");

            RunManager(() =>
            {
                Assert.IsType<ICCameraP2V>(CameraOf(p2v1));
                Assert.IsType<ICCameraP2V>(CameraOf(p2v2));
                Assert.IsType<ICCameraV4Ks>(CameraOf(v4ks));
                Assert.Equal("ICCameraZ4K", CameraOf(z4k).GetType().Name);
                // Devices of one model share the "P2V #" prefix but get different names.
                Assert.StartsWith("P2V #", CameraOf(p2v1).CameraInstanceName);
                Assert.StartsWith("P2V #", CameraOf(p2v2).CameraInstanceName);
                Assert.NotEqual(CameraOf(p2v1).CameraInstanceName, CameraOf(p2v2).CameraInstanceName);
                Assert.Contains(CameraOf(p2v1), _attached);
                Assert.Contains(CameraOf(v4ks), _attached);
            });
        }

        [Fact]
        public void NonDormetroDeviceAndUnknownDormetroPidBecomePlainUVCCameras()
        {
            DsDevice other = AddDevice("USB Webcam", "vid_046d&pid_085b");
            DsDevice unknown = AddDevice("DORMETRO Camera", "vid_1778&pid_0fff");

            RunManager(() =>
            {
                // Exact type: neither another vendor's device nor an unknown pid of this vendor
                // may get a subclass.
                Assert.Equal(typeof(ICUVCCamera), CameraOf(other).GetType());
                Assert.Equal(typeof(ICUVCCamera), CameraOf(unknown).GetType());
            });
        }

        [Fact]
        public void CamerasListsDormetroUsbCamerasFirst()
        {
            AddDevice("USB Webcam", "vid_046d&pid_085b");
            AddDevice("DORMETRO Ziggi-HD", "vid_1778&pid_0210");

            RunManager(() =>
            {
                List<ICCamera> cameras = _manager.cameras;
                // Index of the last vendor-class camera and of the first other one. The assert
                // holds only if every vendor camera comes before every other, and fails if either
                // kind is missing (index -1).
                int lastDormetro = cameras.FindLastIndex(camera => camera is ICIPEVOCamera);
                int firstOther = cameras.FindIndex(camera => !(camera is ICIPEVOCamera));
                Assert.True(lastDormetro >= 0 && firstOther > lastDormetro);
                // Each read of cameras must return a new list object.
                Assert.NotSame(cameras, _manager.cameras);
            });
        }

        [Fact]
        public void RescanDetachesTheDeviceThatIsGone()
        {
            DsDevice kept = AddDevice("DORMETRO Point 2 View", "vid_1778&pid_0208");
            DsDevice gone = AddDevice("DORMETRO V4K PRO", "vid_1778&pid_d002");

            RunManager(() =>
            {
                ICCamera goneCamera = CameraOf(gone);
                Assert.IsType<ICCameraV4KPro>(goneCamera);
                // The device list is static and shared, so it is changed under a lock on the list
                // itself.
                lock (DsDevice.VideoInputDevices)
                {
                    DsDevice.VideoInputDevices.Remove(gone);
                }

                // What the USB watcher does when Windows reports a removed device.
                Type action = typeof(ICCamerasManager).GetNestedType("USBDeviceAction", BindingFlags.NonPublic);
                // Invokes the private scan with the nested enum's RemoveUSB value, both found by
                // name. If either is renamed, GetNestedType or GetMethod returns null and the test
                // throws.
                typeof(ICCamerasManager).GetMethod("ScanUVCCamera", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(_manager, new[] { Enum.Parse(action, "RemoveUSB") });

                Assert.Contains(goneCamera, _detached);
                Assert.DoesNotContain(CameraOf(kept), _detached);
                Assert.Null(CameraOf(gone));
                // The kept pid_0208 device comes out as ICCameraP2VR despite its Point 2 View
                // name.
                Assert.IsType<ICCameraP2VR>(CameraOf(kept));
            });
        }

        [Fact]
        public void RemovedWirelessServiceDetachesItsCameraWhenItAnnouncedIPv4AndIPv6()
        {
            // One announcement carrying both a loopback IPv4 and a loopback IPv6 address, with the
            // model in its TXT record.
            ServiceAnnouncement announcement = new ServiceAnnouncement { Addresses = { IPAddress.Loopback, IPAddress.IPv6Loopback }, Txt = { "model=VZ-X" } };
            typeof(ServiceAnnouncement).GetProperty("Instance").SetValue(announcement, "VZ-X_1234");
            // Takes the machine's first network interface, so the test needs at least one.
            typeof(ServiceAnnouncement).GetProperty("NetworkInterface").SetValue(announcement, NetworkInterface.GetAllNetworkInterfaces()[0]);
            // The lambda reads _manager when called, which is inside RunManager after it is set,
            // not here where it is still null. The sender passed is null.
            Action<string> raise = handler => typeof(ICCamerasManager).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_manager, new object[] { null, new ServiceAnnouncementEventArgs(announcement) });

            RunManager(() =>
            {
                raise("MDnsServiceBrowser_ServiceAdded");
                // Single also checks that the announcement made exactly one camera despite its two
                // addresses.
                ICCamera camera = _manager.cameras.Single(x => x is ICNetCameraVZX);

                raise("MDnsServiceBrowser_ServiceRemoved");

                Assert.Contains(camera, _detached);
                Assert.Empty(_manager.cameras);
            });
        }

        [Fact]
        public void StopMonitorDetachesEveryCamera()
        {
            AddDevice("DORMETRO Ziggi", "vid_1778&pid_0205");
            AddDevice("USB Webcam", "vid_046d&pid_085b");

            RunManager(() =>
            {
                // A snapshot taken before stopping, to compare with the detached list.
                List<ICCamera> cameras = _manager.cameras;

                // RunManager calls stopMonitor again in its finally, so a second call must not
                // throw.
                _manager.stopMonitor();

                Assert.Empty(_manager.cameras);
                // Ordered by UUID so the check ignores the order of the detach posts: every listed
                // camera is detached once, and no other.
                Assert.Equal(cameras.OrderBy(camera => camera.UUID), _detached.OrderBy(camera => camera.UUID));
            });
        }
    }
}
