/*
 * Keeps a panel of radio buttons in step with the attached cameras and passes selection changes to
 * the device view model. Attach and detach notifications add or remove a camera in Cameras and a
 * matching button in DevicesWrapPanel, and choosing a button runs DeviceViewModel.DeviceClick with
 * that camera. The view model calls back through PostResetSelectedStatus to uncheck buttons, and
 * two further notifications change the active camera's number or set the AI microphone check
 * boxes. Buttons are matched to cameras by comparing the button content with CameraInstanceName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomElementKit;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    /// <summary>
    /// VL_DeviceView.xaml 的互動邏輯
    /// </summary>
    public partial class VL_DeviceView : UserControl
    {
        #region Properties
        /// <summary>
        /// Cameras that have a button in DevicesWrapPanel, in the order their buttons were added;
        /// the detach handler uses index Count - 1 of this list as the index of the last button.
        /// </summary>
        public List<ICCamera> Cameras { get; private set; } = new List<ICCamera>();
        #endregion

        #region Constructor & Destructor
        public VL_DeviceView()
        {
            // Loads the XAML so DevicesWrapPanel and the check boxes exist before any handler
            // touches them.
            InitializeComponent();

            // Attach and detach share one handler, which tells them apart by notificationName.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceAttached", updateCameraList);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", updateCameraList);

            // Lets the view model ask this view to uncheck buttons; see
            // ReceiveResetSelectedStatus.
            DeviceViewModel.PostResetSelectedStatus = new VLDeviceViewModel.PostResetSelectedStatusDelegate(ReceiveResetSelectedStatus);
            DeviceViewModel.owner = this;

            NSNotificationCenter.defaultCenter.addNotificationObserver("change_iDocCam_cam_num", do_change_iDocCam_cam_num);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceBtnAI_Mic", refresh_ai_mic);            
        }

        /// <summary>
        /// Unregisters the attach and detach observers when the garbage collector finalizes the
        /// view.
        /// </summary>
        ~VL_DeviceView()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceAttached", updateCameraList);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", updateCameraList);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// userInfo must be an ICCamera; any other payload, including null, is ignored.
        /// </summary>
        private void updateCameraList(string notificationName, object sender, object userInfo)
        {
            if (userInfo != null)
            {
                if (userInfo is ICCamera)
                {
                    ICCamera camera = userInfo as ICCamera;
                    
                    switch (notificationName)
                    {
                        case "DeviceAttached": //insert 

                            // Only ICIPEVOCamera and ICNetCamera instances get a button; any other
                            // camera is dropped here.
                            if (!(camera is ICIPEVOCamera) && !(camera is ICNetCamera)) //ignore unsupported cameras
                                break;

                            // A camera already in the list is not added again, so repeated attach
                            // notifications leave a single button.
                            if (!Cameras.Contains(camera))
                            {
                                Cameras.Add(camera);
                                ICRadioButton cameraButton = new ICRadioButton()
                                {
                                    Style = this.FindResource("VLMenuRadioButtonStyle") as Style,
                                    Content = camera.CameraInstanceName,
                                    Command = DeviceViewModel.DeviceClick,
                                    CommandParameter = camera,
                                    Width = 280
                                    
                                };
                                DevicesWrapPanel.Children.Add(cameraButton);
                                // The first button added is checked and activated, so a device is
                                // selected as soon as one appears; later attachments leave the
                                // selection as it is.
                                if (DevicesWrapPanel.Children.Count == 1)
                                {
                                    cameraButton.IsChecked = true;
                                    if (DeviceViewModel.DeviceClick.CanExecute(cameraButton.CommandParameter))
                                    {
                                        DeviceViewModel.DeviceClick.Execute(cameraButton.CommandParameter);
                                    }
                                }
                            }
                            break;
                        case "DeviceDetached": 
                            if (Cameras.Contains(camera))
                            {
                                Cameras.Remove(camera);

                                bool isDeletedSelectedBtn = false;
                                for (int i = 0; i < DevicesWrapPanel.Children.Count; ++i)
                                {
                                    // Finds the button by its displayed name, removes only the
                                    // first match and records whether it was the selected one.
                                    if (((DevicesWrapPanel.Children[i] as ICRadioButton).Content).ToString() == camera.CameraInstanceName)
                                    {
                                       
                                        if ((DevicesWrapPanel.Children[i] as ICRadioButton).IsChecked == true)
                                            isDeletedSelectedBtn = true;
                                        DevicesWrapPanel.Children.RemoveAt(i);
                                        break;
                                    }
                                }
                                
                                // Example: with buttons A, B and C and B checked, detaching B
                                // leaves two cameras, so index 1 (C) is checked and DeviceClick
                                // runs for C; if B was not checked, the selection does not change.
                                if (Cameras.Count > 0)
                                {
                                    int lastBtnIndex = Cameras.Count - 1;
                                    if (lastBtnIndex >= 0 && isDeletedSelectedBtn)
                                    {
                                        ICRadioButton cameraBtn = DevicesWrapPanel.Children[lastBtnIndex] as ICRadioButton;
                                        cameraBtn.IsChecked = true;
                                        if (DeviceViewModel.DeviceClick.CanExecute(cameraBtn.CommandParameter)) 
                                        {
                                            if (isDeletedSelectedBtn == true) 
                                            {

                                                // IsSupportedSoftware_PowerFrequency is cleared
                                                // before DeviceClick runs for the replacement
                                                // camera.
                                                DeviceViewModel.IsSupportedSoftware_PowerFrequency = false;
                                                DeviceViewModel.DeviceClick.Execute(cameraBtn.CommandParameter);
                                                
                                            }
                                            
                                        }
                                    }
                                }
                                else
                                {
                                    // With no cameras left, the flag is cleared and
                                    // InitializeInterface is posted with a Hashtable whose Camera
                                    // entry is null.
                                    DeviceViewModel.IsSupportedSoftware_PowerFrequency = false;
                                    Hashtable data = new Hashtable();
                                    data["Camera"] = null;
                                    NSNotificationCenter.defaultCenter.postNotification("InitializeInterface", this, data);

                                }
                            }
                            break;
                        default: break;
                    }
                }
            }
        }

        private void InitializeDevice(ICCamera camera, RefreshDeviceMode mode)
        {
            switch (mode)
            {
                case RefreshDeviceMode.Attached:
                    break;
                case RefreshDeviceMode.Detached:
                    break;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the body synchronously on the UI thread. Null data unchecks every
        /// button. Camera data unchecks that camera's button and then runs DeviceClick with it.
        /// Data of any other type does nothing.
        /// </summary>
        private void ReceiveResetSelectedStatus(object sender, object data)
        {
            this.Dispatcher.Invoke(() =>
             {
                 if (data == null)
                 {
                     //* Reset all buttons

                     for (int i = 0; i < DevicesWrapPanel.Children.Count; ++i)
                     {
                         (DevicesWrapPanel.Children[i] as ICRadioButton).IsChecked = false;
                     }
                 }
                 else if (data is ICCamera)
                 {
                     ICCamera camera = data as ICCamera;
                     for (int i = 0; i < DevicesWrapPanel.Children.Count; ++i)
                     {
                         ICRadioButton radioBtn = (DevicesWrapPanel.Children[i] as ICRadioButton);
                         if (radioBtn.Content.ToString() == camera.CameraInstanceName)
                         {
                             radioBtn.IsChecked = false;
                             if (DeviceViewModel.DeviceClick.CanExecute(radioBtn.CommandParameter))
                             {
                                 DeviceViewModel.DeviceClick.Execute(radioBtn.CommandParameter);
                             }
                             break;
                         }
                     }
                 }
             });
        }

        /// <summary>
        /// Expects userInfo to be a Hashtable with a "Camera" entry and a "camNumber" entry whose
        /// text parses as an int. It acts only when that camera's button is checked.
        /// </summary>
        private void do_change_iDocCam_cam_num(string notificationName, object sender, object userInfo)
        {
            this.Dispatcher.Invoke((Action<object>)((info) =>
            {
                // A missing key, a non-numeric camNumber or a camera that is not an
                // ICNetCameraIDocCam throws before SwitchDevice is reached; the empty catch below
                // swallows the exception.
                try
                {
                    ICCamera camera = (info as Hashtable)["Camera"] as ICCamera;
                    int camNumber = int.Parse((info as Hashtable)["camNumber"].ToString());
                    for (int i = 0; i < DevicesWrapPanel.Children.Count; ++i)
                    {
                        ICRadioButton radioBtn = (DevicesWrapPanel.Children[i] as ICRadioButton);
                        if (radioBtn.IsChecked == true && radioBtn.Content.ToString() == camera.CameraInstanceName)
                        {
                            (camera as ICNetCameraIDocCam).useCamNum(camNumber);
                            // isChangingCamNumber is set to true just before SwitchDevice runs and
                            // back to false after it.
                            DeviceViewModel.isChangingCamNumber = true;
                            DeviceViewModel.SwitchDevice(camera);
                            DeviceViewModel.isChangingCamNumber = false;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }), userInfo);
        }

        /// <summary>
        /// Expects a Hashtable with "Camera" and a boolean "AI_MicStatus". When that camera's
        /// button is checked, true checks aiMicOnCheck and false checks aiMicOffCheck.
        /// </summary>
        private void refresh_ai_mic(string notificationName, object sender, object userInfo)
        {
            this.Dispatcher.Invoke((Action<object>)((info) =>
            {
                try
                {
                    ICCamera camera = (info as Hashtable)["Camera"] as ICCamera;
                    // The loop does not stop at a match, so every checked button with that name is
                    // handled.
                    for (int i = 0; i < DevicesWrapPanel.Children.Count; ++i)
                    {
                        ICRadioButton radioBtn = (DevicesWrapPanel.Children[i] as ICRadioButton);
                        if (radioBtn.IsChecked == true && radioBtn.Content.ToString() == camera.CameraInstanceName)
                        {
                            bool status = (bool)(info as Hashtable)["AI_MicStatus"];
                            if (status == true)
                            {
                                aiMicOnCheck.IsChecked = true;
                            }
                            else if (status == false)
                            {
                                aiMicOffCheck.IsChecked = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }), userInfo);
        }
        #endregion

        #region Public Methods
        #endregion

        #region Enumerations
        /// <summary>
        /// Modes taken by InitializeDevice.
        /// </summary>
        private enum RefreshDeviceMode
        {
            Attached,
            Detached
        }
        #endregion
    }
}
