/*
 * Forms the abstract base for a camera function mode: subclasses override the primary and second
 * functions, and the host wires the public delegates that supply stream frames, report status and
 * apply camera formats. Saving a capture runs through SaveFile, which asks GetSaveFileName for a
 * full path built from the shared app settings, writes a JPEG with EXIF data, and then calls
 * save_FileSN to store the advanced serial counter. CheckFormat compares the camera's current
 * resolution with a limit and, when it is too large, stores a smaller format of similar aspect
 * ratio in SwitchFormat. ResetFormat applies that pending format, and the "ResolutionChanged"
 * observer clears it once the camera reports a change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.FileKit;
using System.IO;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;
using com.dormetro.windows.ImageKit;
using System.Drawing;
using com.dormetro.windows.VICameraProxyKit;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Threading;

namespace com.dormetro.windows.VisualizerLTSE.FunctionModeKit
{
    public abstract class VLFunctionModeController : DependencyObject
    {
        /// <summary>
        /// Picks the branch in SaveFile and GetSaveFileName; only Image is written by SaveFile,
        /// while Video only affects file naming.
        /// </summary>
        public enum FileType
        {
            Image,
            Video,
        }

        #region Delegate

        /// <summary>
        /// Raised with "FunctionEndPrepare" and false when a resolution change does not match the
        /// pending SwitchFormat.
        /// </summary>
        public PostFunctionStatusDelegate PostFunctionaInfo;
        public delegate void PostFunctionStatusDelegate(string notificationName, object sender, object data);

        public PostRefreshMenuDelegate RequestRefreshMenu;     
        public delegate void PostRefreshMenuDelegate(object sender, object data);

        private List<VLMenuButton.MenuType> _supportedMenu;

        /// <summary>
        /// CheckFormat calls this without a null check once it picks a replacement format, so it
        /// must be assigned before that call.
        /// </summary>
        public delegateShowRecordResolutionTooBig showRecordResolutionTooBig;
        public delegate void delegateShowRecordResolutionTooBig(string str);

        /// <summary>
        /// Supplies the frame returned by CaptureBitmap; when it is unset, CaptureBitmap yields
        /// null.
        /// </summary>
        public GetBitmapDelegate GetStreamBitmap;
        public delegate Bitmap GetBitmapDelegate();

        public GetStreamViewSourceDelegate GetStreamViewSource;
        public delegate void GetStreamViewSourceDelegate(object sender, out WriteableBitmap source);

        /// <summary>
        /// ResetFormat invokes this directly with SwitchFormat, so it must be assigned before
        /// ResetFormat runs with a pending format.
        /// </summary>
        public delegateSetCameraFormat setCameraFormat;
        public delegate void delegateSetCameraFormat(Dictionary<ICCamera.FormatKey, object> cameraSrcFormat);


        #endregion

        public ICCamera ActionCamera { get; set; }
        private SaveFileDialog SaveFileDialog { get; set; } = new SaveFileDialog();

        //Format
        private enum FormatRatioMode
        {
            FiveToFour,
            FourToThree,
            SixteenToNine,
        }


        /// <summary>
        /// Holds a pending downgrade format; a non-empty dictionary means a switch is pending.
        /// CheckFormat fills it, ResetFormat applies it, and ReceiveDeviceValueChanged replaces it
        /// with an empty dictionary.
        /// </summary>
        private Dictionary<ICCamera.FormatKey, object> SwitchFormat { get; set; } = new Dictionary<ICCamera.FormatKey, object>();

        


        public VLFunctionModeController(ICCamera camera)
        {
            ActionCamera = camera;
            // Subscribes to resolution changes so that a pending format switch can be finished or
            // abandoned in ReceiveDeviceValueChanged.
            NSNotificationCenter.defaultCenter.addNotificationObserver("ResolutionChanged", ReceiveDeviceValueChanged);
        }


        #region Primary
        /// <summary>
        /// Read by ReceiveDeviceValueChanged to decide whether to resume the primary function after
        /// a switched resolution, and cleared there when the switch does not match.
        /// </summary>
        public virtual bool IsPreparingPrimary { get; set; }
        public virtual void PreparingPrimaryFunction()
        {
        }

        public virtual VLFunctionButton.FunctionIconType PrimaryFunctionType { get; set; }

        public virtual bool IsPrimaryAction { get; set; }
        public virtual void PrimaryFunction(bool isAction)
        {
        }
        #endregion

        #region Second
        public virtual VLFunctionButton.FunctionIconType SecondFunctionType { get; set; }

        public virtual bool IsSecondAction { get; set; }
        public virtual void SecondFunction(bool isAction)
        {
        }
        #endregion

        /// <summary>
        /// Stops only a running primary function; an active second function is left as it is.
        /// </summary>
        public virtual void ForcedEndFunction()
        {
            if (IsPrimaryAction)
            {
                this.PrimaryFunction(false);
            }
        }

        public virtual bool IsLockClose
        {
            get { return false; }
        }

        /// <summary>
        /// Builds a new list on each read by casting the indexes 0 to count-1, so it yields every
        /// menu type only when the enum values run contiguously from zero.
        /// </summary>
        public virtual List<VLMenuButton.MenuType> SupportedMenu
        {
            get
            {
                _supportedMenu = new List<VLMenuButton.MenuType>();
                for (int index = 0; index < Enum.GetNames(typeof(VLMenuButton.MenuType)).Count(); index++)
                {
                    _supportedMenu.Add((VLMenuButton.MenuType)index);
                }
                return _supportedMenu;
            }
        }

        public virtual void ReceiveMessageFeedback(string notificationName, object sender, object data)
        {

        }

        public virtual Bitmap CaptureBitmap
        {
            get
            {
                Bitmap source = null;
                if(GetStreamBitmap !=null)
                {
                    source = GetStreamBitmap();
                }

                return source;
            }
        }

        public virtual WriteableBitmap CaptureWriteableBitmap
        {
            get
            {
                WriteableBitmap source = null;
                // The out parameter stays null when no delegate is attached.
                GetStreamViewSource?.Invoke(this, out source);
                return source;
            }
        }

        /// <summary>
        /// Only FileType.Image is written; a Video request leaves isSaved false. The Bitmap in data
        /// is disposed on every path, so the caller must not use it afterwards. A data object that
        /// is not a Bitmap throws InvalidCastException, which is caught and reported as not saved.
        /// </summary>
        public virtual void SaveFile(object data, FileType type, DateTime time, out bool isSaved)
        {
            isSaved = false;
            try
            {
                if (type == FileType.Image)
                {
                    if (data != null)
                    {
                        Bitmap bitmap = (Bitmap)data;

                        string fileName;
                        // An empty name means the user cancelled a dialog, no folder was set or
                        // the folder failed the access check.
                        this.GetSaveFileName(FileType.Image, time, out fileName);
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            bitmap.Save(fileName, ICImageEncoder.GetEncoderInfo(ImageFormat.Jpeg), ICImageEncoder.EncoderParameterFormat());


                            // Adds EXIF tags to the JPEG already on disk, using the camera's short
                            // model and the capture time.
                            ICImageExif.WriteExif(fileName, "DORMETRO", ActionCamera.ShortModel, time);

                            isSaved = true;
                        }
                        else
                        {
                            isSaved = false;
                        }
                        bitmap?.Dispose();
                        bitmap = null;
                    }
                    else
                    {
                        isSaved = false;
                    }
                }
            }
            catch (Exception) { isSaved = false; (data as Bitmap)?.Dispose(); }
            // The serial is persisted only after a successful write, so a failed or cancelled save
            // does not store the advanced counter.
            if(isSaved)
            {
                save_FileSN();
            }
        }

        /// <summary>
        /// Writes FileSN back to the settings table only when the key already exists and the stored
        /// value differs. Example: with 7 stored and the Date format, the file is named with 00007,
        /// FileSN becomes 8, and 8 is saved. The Default format does not advance FileSN, so nothing
        /// is written.
        /// </summary>
        public void save_FileSN()
        {
            if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.FileSN) && Convert.ToInt32(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN]) != this.FileSN)
            {
                VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN] = this.FileSN;
                VLSettingsController.SharedSettings.RequestSaveAppSettings(this);
            }

        }
        /// <summary>
        /// Reloaded from the settings at the start of each GetSaveFileName call, then advanced
        /// there by the Date and Custom formats.
        /// </summary>
        private int FileSN { get; set; }

        /// <summary>
        /// Get File's SaveName
        /// </summary>
        /// <param name="fileType">FileType</param>
        /// <param name="time">DateTime</param>
        /// <param name="fileName">FileName</param>
        public virtual void GetSaveFileName(FileType fileType, DateTime time, out string fileName)
        {
            fileName = string.Empty;

            bool isPath = false;
            string filePath = string.Empty;
            VLSettingsController.FileNameFormat fileNameFormat = VLSettingsController.FileNameFormat.Default;
            if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.FileNameFormat))
            {
                // Enum.Parse throws on an unknown stored name; inside SaveFile that exception is
                // caught and the save is reported as failed.
                fileNameFormat = (VLSettingsController.FileNameFormat)Enum.Parse(typeof(VLSettingsController.FileNameFormat), VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileNameFormat].ToString());
            }

            if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.FileSN))
            {
                try
                {
                    FileSN = Convert.ToInt32(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN]);
                }
                catch (Exception)
                {
                    // A stored serial that cannot be converted is reset to 0 in the shared table
                    // before it is used.
                    VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN] = 0;
                    FileSN = Convert.ToInt32(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileSN]);
                }
                
            }

            if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.FilePathAskStatus))
            {
                // When asking for a folder is enabled, the folder dialog's last selection becomes
                // the starting path and the fixed FilePath setting is ignored.
                isPath = Convert.ToBoolean(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FilePathAskStatus]);
                filePath = VLMainController.SharedController.FolderBrowserDialog.SelectedPath;
            }

            if (!isPath && VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.FilePath))
            {
                filePath = VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FilePath].ToString();
            }

            switch (fileNameFormat)
            {
                case VLSettingsController.FileNameFormat.Default:
                    // Uses the capture time down to the second and consumes no serial number.
                    fileName = time.ToString("yyyy-MM-dd-HHmmss");
                    break;
                case VLSettingsController.FileNameFormat.Date:
                    // Post-increment uses the current serial and then advances it; PadLeft only
                    // adds zeros, so 42 becomes "00042" while 123456 keeps all six digits.
                    fileName = string.Format("{0}_{1}", time.ToString("yyyy-MM-dd"), string.Format("{0}", FileSN++).PadLeft(5, '0'));
                    break;

                case VLSettingsController.FileNameFormat.Custom:
                    string fileNameCustomed = string.Empty;
                    if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.FileNameCustomed))
                    {
                        fileNameCustomed = VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.FileNameCustomed].ToString();
                    }
                    // With no custom prefix stored, the name starts with the underscore, as in
                    // "_00042".
                    fileName = string.Format("{0}_{1}", fileNameCustomed, string.Format("{0}", FileSN++).PadLeft(5, '0'));
                    break;
                case VLSettingsController.FileNameFormat.AlwaysAsk:
                    // Cleared so the folder dialog below is not shown a second time, because the
                    // save dialog already picks the folder.
                    isPath = false;
                    SaveFileDialog.FileName = string.Empty;
                    // Opens in the known folder, or on the desktop when none is set.
                    SaveFileDialog.InitialDirectory = string.IsNullOrEmpty(filePath) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : filePath;
                    switch (fileType)
                    {
                        case FileType.Image:
                            SaveFileDialog.Filter = "Image files (*.jpg)|*.jpg";
                            break;
                        case FileType.Video:
                            Dictionary<ICCamera.FormatKey, object> camera_fmt;
                            ActionCamera.getFormat(out camera_fmt);
                            // Heights strictly above 1080 get .wmv, so 1080 itself gets .mp4; the
                            // extension step below uses the same test.
                            if (Convert.ToInt32(camera_fmt[ICCamera.FormatKey.Height]) > 1080) // over FHD 1080P
                            {
                                SaveFileDialog.Filter = "Video files (*.wmv)|*.wmv";
                            }
                            else
                            {
                                SaveFileDialog.Filter = "Video files (*.mp4)|*.mp4";
                            }
                            break;
                    }

                    if (SaveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen folder and base name replace the computed ones, and the
                        // extension typed in the dialog is dropped and added again below.
                        filePath = System.IO.Path.GetDirectoryName(SaveFileDialog.FileName);
                        fileName = System.IO.Path.GetFileNameWithoutExtension(SaveFileDialog.FileName);
                        if (VLMainController.SharedController.FolderBrowserDialog.SelectedPath != filePath)
                        {
                            // Remembers the chosen folder in the shared folder dialog so the next
                            // save starts there.
                            VLMainController.SharedController.FolderBrowserDialog.SelectedPath = filePath;
                        }
                    }
                    else
                    {
                        // A cancelled dialog empties the path, which makes the method return an
                        // empty file name below.
                        filePath = string.Empty;
                    }
                    break;
            }

            // Runs only when asking for a folder is enabled and the naming format is not
            // AlwaysAsk.
            if (isPath) // IsAlwaysSelectPath 
            {
                // just await proceed is OK, otherwise cause lost direct save.
                if (VLMainController.SharedController.FolderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    filePath = VLMainController.SharedController.FolderBrowserDialog.SelectedPath;
                }
                else
                {
                    filePath = string.Empty;
                }
            }

            // Every cancelled dialog or missing folder ends here with an empty file name, which is
            // the only failure signal returned to callers.
            if (string.IsNullOrEmpty(filePath))
            {
                fileName = string.Empty;
                return;
            }

            bool isAccess;
            ICAccessPermission.CheckFilePathAccessPermission(filePath, out isAccess);

            if (isAccess)
            {
                // Joins with a backslash and then adds the extension picked by file type and, for
                // video, by the camera's current height.
                fileName = string.Format(@"{0}\{1}", filePath, fileName);

                switch (fileType)
                {
                    case FileType.Image:
                        fileName += @".jpg";
                        break;
                    case FileType.Video:
                        Dictionary<ICCamera.FormatKey, object> camera_fmt;
                        ActionCamera.getFormat(out camera_fmt);
                        if (Convert.ToInt32(camera_fmt[ICCamera.FormatKey.Height]) > 1080) // over FHD 1080P
                        {
                            fileName += @".wmv";
                        }
                        else
                        {
                            fileName += @".mp4";
                        }
                        break;
                    default:
                        fileName = string.Empty;
                        break;
                }
            }
            else
            {
                fileName = string.Empty;
            }
        }



        /// <summary>
        /// Reports true when the camera format fits the limit or cannot be read, and false when no
        /// camera is set. When the format is too large and a smaller candidate of the same ratio
        /// class exists, it stores that candidate in SwitchFormat, shows a message and still
        /// reports false.
        /// </summary>
        public virtual void CheckFormat(double maxWidth, double maxHeight, out bool isSupported)
        {
            isSupported = true;
            if (ActionCamera != null)
            {
                Dictionary<ICCamera.FormatKey, object> camera_fmt;
                ActionCamera.getFormat(out camera_fmt);
                if (camera_fmt.Count > 0)
                {
                    double cur_width = Convert.ToDouble(camera_fmt[ICCamera.FormatKey.Width]);
                    double cur_height = Convert.ToDouble(camera_fmt[ICCamera.FormatKey.Height]);
                    // On OS version 6.1 each side is checked against its own limit; elsewhere only
                    // the pixel area is compared. Example with a 1920x1080 limit: 1440x1440 has an
                    // area of 2,073,600, equal to the limit, so it passes elsewhere but fails here
                    // because 1440 exceeds 1080.
                    if(Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                    {
                        if (cur_width > maxWidth || cur_height > maxHeight)
                        {
                            isSupported = false;
                        }
                    }
                    else
                    {
                        if (cur_width * cur_height > maxWidth * maxHeight)
                        {
                            isSupported = false;
                        }
                    }

                    
                    if (!isSupported)
                    {
                        List<Dictionary<ICCamera.FormatKey, object>> format720;
                        // Lists the camera formats against the main controller's minimum width and
                        // height; an empty list leaves isSupported false and SwitchFormat
                        // unchanged.
                        VICameraProxy.SharedProxy.CustomFormats(ActionCamera, VLMainController.SharedController.MinimumFormatWidth, VLMainController.SharedController.MinimumFormatHeight, 0, 0, out format720);
                        if (format720.Count > 0)
                        {
                            // Math.Round uses banker's rounding, so 1280x1024 (1.25) rounds to 1.2
                            // and is FiveToFour, 4:3 rounds to 1.3 and 2560x1440 rounds to 1.8,
                            // which is SixteenToNine.
                            double ratio = Math.Round(cur_width / cur_height, 1);
                            FormatRatioMode ratiomode = ratio <= Math.Round((double)5 / (double)4, 1) ? FormatRatioMode.FiveToFour : ratio <= Math.Round((double)4 / (double)3, 1) ? FormatRatioMode.FourToThree : FormatRatioMode.SixteenToNine;

                            // A single available format counts as supported, and no switch is
                            // stored.
                            if (format720.Count == 1) //one 720p setting
                            {
                                isSupported = true;
                                return;
                            }

                            double width, height;
                            bool change;
                            // Candidates are checked in list order, and the first match wins.
                            for (int i = 0; i < format720.Count; i++)
                            {
                                change = false;
                                width = Convert.ToDouble(format720[i][ICCamera.FormatKey.Width]);
                                height = Convert.ToDouble(format720[i][ICCamera.FormatKey.Height]);
                                double temp_ratio = Math.Round(width / height, 1);
                                // A candidate must fit both limits and be strictly smaller than
                                // the current format in both width and height.
                                if (width <= maxWidth && height <= maxHeight && width<cur_width && height<cur_height)
                                {
                                    switch (ratiomode)
                                    {
                                        case FormatRatioMode.FourToThree:
                                            if (temp_ratio <= Math.Round((double)4 / (double)3, 1) && temp_ratio > Math.Round((double)5 / (double)4, 1))
                                            {
                                                change = true;
                                            }
                                            break;
                                        case FormatRatioMode.FiveToFour:
                                            if (temp_ratio <= Math.Round((double)5 / (double)4, 1))
                                            {
                                                change = true;
                                            }
                                            break;
                                        case FormatRatioMode.SixteenToNine:
                                            // Because 1.3 is above 1.2, this test reduces to a
                                            // rounded ratio greater than 1.3.
                                            if (temp_ratio > Math.Round((double)5 / (double)4, 1) && temp_ratio > Math.Round((double)4 / (double)3, 1))
                                            {
                                                change = true;
                                            }
                                            break;
                                    }

                                    if (change)
                                    {

                                        //Display error message to notify user 
                                        SwitchFormat = format720[i];
                                        // Takes the localized message from the first merged
                                        // resource dictionary and replaces "{0}" with the
                                        // candidate size, as in "1280 x 720".
                                        string str = ((System.Windows.Application.Current.Resources.MergedDictionaries[0]["lang_record_resolution_msg"]).ToString()).Replace("{0}", width.ToString() + " x " + height.ToString());
                                        showRecordResolutionTooBig(str);
                                        return;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else
            {
                isSupported = false;
            }
        }

        /// <summary>
        /// Only asks the host to apply the pending format; SwitchFormat is cleared later, when the
        /// matching resolution notification arrives.
        /// </summary>
        public virtual void ResetFormat()
        {
            if (ActionCamera != null)
            {
                if (SwitchFormat.Count > 0)
                {
                    setCameraFormat(SwitchFormat);
                }
            }
        }

        /// <summary>
        /// Handles notifications only for this controller's camera, and only while a switch is
        /// pending and the payload has a "Format" entry.
        /// </summary>
        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo)
        {
            if (userInfo != null)
            {
                Hashtable table = userInfo as Hashtable;
                if (ActionCamera != null && table.ContainsKey("Camera"))
                {
                    ICCamera camera = table["Camera"] as ICCamera;
                    if (ActionCamera == camera && notificationName == "ResolutionChanged")
                    {
                        if (table.ContainsKey("Format") && SwitchFormat.Count > 0)
                        {
                            Dictionary<ICCamera.FormatKey, object> camera_fmt = (Dictionary<ICCamera.FormatKey, object>)table["Format"];
                            // Dictionary equality here compares references, so only the same
                            // dictionary instance that was passed on through ResetFormat counts as
                            // a match.
                            if (SwitchFormat == camera_fmt)
                            {
                                // Blocks the notifying thread for three seconds before the primary
                                // function is resumed.
                                Thread.Sleep(3000);
                                if (IsPreparingPrimary)
                                {
                                    this.PrimaryFunction(true);
                                }
                                
                            }
                            else
                            {
                                // A different format means the pending switch did not happen, so
                                // preparation is reported as ended and cleared.
                                PostFunctionaInfo?.Invoke("FunctionEndPrepare", this, false);
                                IsPreparingPrimary = false;
                            }
                            // Cleared in both branches, so later resolution notifications are
                            // ignored until CheckFormat stores a new switch.
                            SwitchFormat = new Dictionary<ICCamera.FormatKey, object>();
                        }
                    }
                }

            }
        }

    }
}
