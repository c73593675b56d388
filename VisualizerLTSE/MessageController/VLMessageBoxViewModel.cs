/*
 * InstallMessageViewModel fills this view model from a Hashtable and keeps the window that OK and
 * Cancel later close. In Wireless mode, OK first writes the typed account and password into the
 * camera and asks it to authenticate. A failure sets IsLoginFailed and leaves the window open for
 * another try. IsCancelVisible is computed, so bindings learn of it only through the change notice
 * that InstallMessageViewModel raises for all properties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Input;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;

namespace com.dormetro.windows.VisualizerLTSE.MessageController
{
    /// <summary>
    /// Message window view model: a message with OK (and Cancel when IsAction is set), or the login
    /// of a wireless camera (Device), whose result the camera posts as "WirelessAuthentication".
    /// </summary>
    public class VLMessageBoxViewModel : INotifyPropertyChanged
    {
        public enum MessageMode
        {
            Message,
            Wireless
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommand OKClick { get; set; }
        public ICommand CancelClick { get; set; }

        public MessageMode Mode { get; private set; } = MessageMode.Message;
        public string Message { get; private set; } = string.Empty;
        public bool IsAction { get; private set; }
        public bool IsCancelVisible
        {
            // In Wireless mode this is true whatever IsAction holds.
            get { return IsAction || Mode == MessageMode.Wireless; }
        }

        public string Account { get; set; } = string.Empty;
        /// <summary>
        /// Set by the interface from its PasswordBox.
        /// </summary>
        public string Password { get; set; } = string.Empty;
        public bool IsLoginFailed { get; private set; }

        private ICNetCamera Device { get; set; }
        private object messageWindow;

        public VLMessageBoxViewModel()
        {
            OKClick = new ICRelayCommand(OKAction);
            CancelClick = new ICRelayCommand((parameter) => CloseMessage());
        }

        /// <summary>
        /// data: Hashtable with MessageTitle, Message, MessageMode, IsAction and Device (see
        /// VLMainController.CommonString).
        /// </summary>
        public void InstallMessageViewModel(object window, object data)
        {
            messageWindow = window;
            // data must be a Hashtable; anything else leaves dictData null, and the Contains call
            // below then throws NullReferenceException.
            Hashtable dictData = data as Hashtable;
            if (dictData.Contains(VLMainController.CommonString.MessageMode))
            {
                // Parsing ignores case, so "wireless" also selects Wireless mode; a name that is
                // not in the enum throws.
                Mode = (MessageMode)Enum.Parse(typeof(MessageMode), dictData[VLMainController.CommonString.MessageMode].ToString(), true);
            }
            if (dictData.Contains(VLMainController.CommonString.Message))
            {
                Message = dictData[VLMainController.CommonString.Message].ToString();
            }
            if (dictData.Contains(VLMainController.CommonString.IsAction))
            {
                IsAction = Convert.ToBoolean(dictData[VLMainController.CommonString.IsAction]);
            }
            // The Hashtable indexer returns null for a missing key, so no Contains check is needed
            // before reading Device.
            Device = dictData[VLMainController.CommonString.Device] as ICNetCamera;
            if (Device != null)
            {
                Account = Device.NetDeviceAccount;
            }
            // A null property name tells bindings that every property changed, including the
            // computed IsCancelVisible.
            OnPropertyChanged(null);
        }

        private void OKAction(object parameter)
        {
            if (Mode == MessageMode.Wireless && Device != null)
            {
                Device.NetDeviceAccount = Account;
                Device.NetDevicePassword = Password;

                bool result;
                // The outcome comes back through the out parameter, so it is known before the
                // window is either closed or kept open.
                Device.WirelessAuthentication(true, out result);
                IsLoginFailed = !result;
                OnPropertyChanged("IsLoginFailed");
                if (!result)
                {
                    // A failed login keeps the window open with the typed account and password
                    // still in place.
                    return;
                }
            }
            CloseMessage();
        }

        private void CloseMessage()
        {
            // messageWindow is held as object; if it is not a VLMessageBoxWindow, the as cast
            // yields null and the Close call throws.
            if (messageWindow != null)
            {
                (messageWindow as VLMessageBoxWindow).Close();
            }
        }
    }
}
