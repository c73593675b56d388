/*
 * Classifies raw device messages by comparing byte arrays with fixed five-byte patterns. It also
 * provides a view model whose exit command raises a close-request event. GetMsgType first checks a
 * two-byte prefix, then compares the whole array with each stored pattern in turn, and returns
 * None when nothing matches. The view model wires its command to a private method that raises the
 * event only when it has subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace com.dormetro.Presenter.CameraKit {
    /// <summary>
    /// Device message list
    /// </summary>
    public class DeviceDataList {

        /// <summary>
        /// The array must hold at least two bytes, because the first two are read before any length
        /// check. Any array starting 0x01, 0x06 is classed as Exposure, whatever its length or
        /// later bytes.
        /// </summary>
        public static DeviceMessage GetMsgType(byte[] argData) {
            if ((argData[0] == 0x01) && (argData[1] == 0x06)) {
                return DeviceMessage.Exposure;
            } else if (ByteArrayCompare(argData, m_Snap_Shot_Btn)) {
                return DeviceMessage.Snap_Shot_Btn;
            } else if (ByteArrayCompare(argData, m_Focus_Btn_Press)) {
                return DeviceMessage.Focus_Btn_Press;
            } else if (ByteArrayCompare(argData, m_Focus_Begin)) {
                return DeviceMessage.Focus_Begin;
            } else if (ByteArrayCompare(argData, m_Focus_Finish)) {
                return DeviceMessage.Focus_Finish;
            } else if (ByteArrayCompare(argData, m_S_AF)) {
                return DeviceMessage.S_AF;
            } else if (ByteArrayCompare(argData, m_C_AF)) {
                return DeviceMessage.C_AF;
            } else {
                return DeviceMessage.None;
            }
        }

        /// <summary>
        /// Arrays match only when their lengths are equal and every byte agrees, so a six-byte
        /// message never matches a five-byte pattern.
        /// </summary>
        private static bool ByteArrayCompare(byte[] a1, byte[] a2) {
            if (a1.Length != a2.Length) {
                return false;
            }

            for (int a = 0; a < a1.Length; a++) {
                if (a1[a] != a2[a]) {
                    return false;
                }
            }
            return true;
        }

        static byte[] m_Snap_Shot_Btn = new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00 };
        static byte[] m_Focus_Btn_Press = new byte[] { 0x01, 0x02, 0x03, 0x00, 0x00 };
        static byte[] m_Focus_Begin = new byte[] { 0x01, 0x02, 0x01, 0x00, 0x00 };
        static byte[] m_Focus_Finish = new byte[] { 0x01, 0x02, 0x02, 0x00, 0x00 };
        static byte[] m_S_AF = new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00 };
        static byte[] m_C_AF = new byte[] { 0x01, 0x03, 0x01, 0x00, 0x00 };
        static byte[] m_Exposure = new byte[] { 0x01, 0x06, 0x00, 0x00, 0x00 };
    }
}

namespace com.dormetro.Presenter.ToolKit {
    class MyViewModel : DependencyObject {
        public System.Windows.Input.ICommand ExitCommand { get; set; }

        public event EventHandler eventRequestClose;

        public MyViewModel() {
            // Executing the command calls CloseWindow, which turns the command into a
            // close-request event.
            ExitCommand = new MyCommand(CloseWindow);
        }

        private void CloseWindow() {
            // The delegate is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            EventHandler handler = eventRequestClose;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
