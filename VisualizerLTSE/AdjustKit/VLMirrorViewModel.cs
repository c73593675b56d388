/*
 * Mirrors the live image of the camera the panel was initialized with: none, vertical, horizontal
 * or both. The choice is kept per camera by VLCameraSettingsController, restored on initialization
 * and handed to PostMirrorStatus, whose receiver flips the view.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Windows.Input;
using MirrorType = com.dormetro.windows.VisualizerLTSE.VLCameraKit.VLCameraSettingsController.MirrorType;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit
{
    public class VLMirrorViewModel : VLAdjustViewModel
    {
        public ICommand MirrorClick { get; set; }

        /// <summary>
        /// Starts as None, so IsAction is false until a kept mirror or a click changes it.
        /// </summary>
        public MirrorType Mirror { get; private set; } = MirrorType.None;
        public bool IsMirrorNone { get { return Mirror == MirrorType.None; } }
        public bool IsMirrorVertical { get { return Mirror == MirrorType.Vertical; } }
        public bool IsMirrorHorizontal { get { return Mirror == MirrorType.Horizontal; } }
        public bool IsMirrorBoth { get { return Mirror == MirrorType.Both; } }
        /// <summary>
        /// True for Vertical, Horizontal and Both; false only for None.
        /// </summary>
        public bool IsAction { get { return Mirror != MirrorType.None; } }

        public VLMirrorViewModel()
        {
            MirrorClick = new ICRelayCommand(SwitchMirror);
        }

        /// <summary>
        /// The sender must be non-null or this throws. A null camera, or a camera with no kept
        /// mirror, resets to None.
        /// </summary>
        public void InitializeMirrorViewModel(object sender, ICCamera camera)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            ActionCamera = camera;
            MirrorType mirror = MirrorType.None;
            if (camera != null && VLCameraSettingsController.SharedCameraSettings.IsKeepedCameraItem(camera, VLCameraSettingsController.CameraSettingsItem.Mirror))
            {
                // The kept value is turned back into the enum through its string, ignoring case;
                // for example, a kept Both gives "Both", which parses to MirrorType.Both.
                mirror = (MirrorType)Enum.Parse(typeof(MirrorType), VLCameraSettingsController.SharedCameraSettings.CameraSettingsGroup[camera][VLCameraSettingsController.CameraSettingsItem.Mirror].ToString(), true);
            }
            // SetMirror runs even for None, so the receiver of PostMirrorStatus is reset whenever
            // a camera is initialized.
            SetMirror(mirror);
        }

        /// <summary>
        /// The parameter is a MirrorType name, such as "Both".
        /// </summary>
        private void SwitchMirror(object parameter)
        {
            if (parameter != null)
            {
                // Parsing ignores case, so "both" and "Both" give the same value; a name that is
                // not a MirrorType makes Enum.Parse throw.
                MirrorType mirror = (MirrorType)Enum.Parse(typeof(MirrorType), parameter.ToString(), true);
                // Kept with ActionCamera as the key before the view changes, so the choice comes
                // back the next time this camera is initialized.
                VLCameraSettingsController.SharedCameraSettings.AddCameraSettingsInfo(ActionCamera, VLCameraSettingsController.CameraSettingsItem.Mirror, mirror, true);
                SetMirror(mirror);
            }
        }

        private void SetMirror(MirrorType mirror)
        {
            Mirror = mirror;
            // A null property name tells WPF bindings that every property changed, so the four
            // IsMirror flags and IsAction all refresh at once.
            OnPropertyChanged(null);
            PostMirrorStatus?.Invoke(this, mirror);
        }

        public delegate void PostMirrorStatusDelegate(object sender, MirrorType mirror);
        public PostMirrorStatusDelegate PostMirrorStatus;
    }
}
