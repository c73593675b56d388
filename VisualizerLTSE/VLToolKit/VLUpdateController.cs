/*
 * Checks a web service for newer versions. The singleton wires ICUpdateTool's static callbacks to
 * itself on first access. CheckUpdatInfo builds the query URL from the product id, the
 * executable's file version, address width, UUID, culture and OS version, then hands it to
 * ICUpdateTool.ReadUpdateInfo. The reply arrives in ResponesCallback, which moves to the UI thread
 * through Dispatcher and reports through checkUpdateAlert: mode 1 for an up-to-date message, mode
 * 2 for release notes. checkUpdateAlert must be assigned before any check runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

using com.dormetro.windows.AppKit;
using com.dormetro.windows.ToolKit;

using com.dormetro.windows.VisualizerLTSE.MainWindowController;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;
using System.Diagnostics;
using System.Reflection;

namespace com.dormetro.windows.VisualizerLTSE.VLToolKit
{
    /// <summary>
    /// Deriving from DependencyObject ties Dispatcher to the thread that first reads
    /// ShareUpdateController, which must be the UI thread for the Invoke calls below.
    /// </summary>
    public class VLUpdateController : DependencyObject
    {
        /// <summary>
        /// In this class, displayMode is 1 for the "latest version" text and 2 for the new-version
        /// text with release notes.
        /// </summary>
        public delegate void delegateCheckUpdateAlert(string str, int displayMode);
        public delegateCheckUpdateAlert checkUpdateAlert;

        private static VLUpdateController _controller;
        private const int ProductID = 163;
        private const string AccessToken = "YOUR_ACCESS_TOKEN";
        /// <summary>
        /// The eight placeholders are filled in order by the string.Format call in CheckUpdatInfo.
        /// </summary>
        private const string URLFormat = "https://updates.example/api/update/version?product_id={0}&version={1}&type={2}&platform={3}&arch={4}&client_id={5}&lang={6}&os_version={7}";

        private bool _isDownloadAction;
        private double _lastProgress;

        public static VLUpdateController ShareUpdateController
        {
            get
            {
                // The static callbacks are assigned only here, so they always point at this single
                // instance.
                if(_controller == null) {
                    _controller = new VLUpdateController();
                    ICUpdateTool.ResponesUpdateInfo = new ICUpdateTool.ResponesUpdateInfoDelegate(_controller.ResponesCallback);
                    ICUpdateTool.DownloadInfoCallback = new ICUpdateTool.DownloadInfoCallbackDelegate(_controller.DownProgress);
                }
                return _controller;
            }
        }

        /// <summary>
        /// Empty when the UUID setting is missing, and that stops CheckUpdatInfo before any request
        /// is made.
        /// </summary>
        private string UUID
        {
            get
            {
                string uuid = string.Empty;
                if(VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.UUID))
                {
                    uuid = VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.UUID].ToString();
                }

                return uuid;
            }
        }
        
        public string DownlaodUrl {
            get;
            private set;
        }
        
        public string WebUrl {
            get;
            private set;
        }

        public bool IsAdministrator {
            get;
            private set;
        }

        public bool IsCancelDownload {
            get;
            private set;
        }

        public List<Hashtable> UpdateInfoList {
            get;
            private set;
        } = new List<Hashtable>();

        /// <summary>
        /// async void, so callers cannot await it. The notification is posted only when the result
        /// is true. If the check throws, IsAdministrator keeps its previous value.
        /// </summary>
        public async void CheckAdministrator()
        {
            try
            {
                IsAdministrator = await ICUpdateTool.IsAdministratorType();

                if(IsAdministrator)
                {
                    NSNotificationCenter.defaultCenter.postNotification("UserAccountAccess", this, IsAdministrator);
                }
            }
            catch(Exception ex)
            {

            }
        }

        private string OSVersion {
            get;
            set;
        } = "6.1.0";

        private string _addressWidth = string.Empty;

        private object ParentSender
        {
            get;
            set;
        }

        public void CheckUpdatInfo(object sender, bool isAuto)
        {
            ParentSender = sender;

            try
            {
                // _addressWidth starts empty, so the first call always reads both values from the
                // system; later calls reuse them.
                if (string.IsNullOrEmpty(OSVersion) || string.IsNullOrEmpty(_addressWidth))
                {
                    OSVersion = SystemKit.ICSystemInfo.OSVersion;
                    _addressWidth = SystemKit.ICSystemInfo.AddressWidth;
                }

                // If any part is empty, the method returns without a request or an alert, even for
                // a manual check.
                if (!string.IsNullOrEmpty(UUID) && !string.IsNullOrEmpty(OSVersion) && !string.IsNullOrEmpty(_addressWidth))
                {
                    string updateUrl = string.Empty;

                    // The lang parameter uses CurrentCulture.Name, such as "en-US", not the
                    // interface culture in Resources.Culture.
                    updateUrl = string.Format(URLFormat, ProductID, FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion, "msi", "windows", _addressWidth, UUID, CultureInfo.CurrentCulture.Name, OSVersion);
                   
                    if (!string.IsNullOrEmpty(updateUrl))
                    {
                        ICUpdateTool.ReadUpdateInfo(updateUrl, AccessToken);
                    }
                }
            }
            catch(Exception ex)
            {
                // Only a manual check (isAuto false) shows the "latest version" message on
                // failure, with {app_name} replaced by the application name.
                if (!isAuto)
                {
                    string str = App.Current.Resources.MergedDictionaries[0]["lang_appIsLatest2"].ToString().Replace("{app_name}", VLMainWindow.app_name);
                    checkUpdateAlert(str, 1);
                }
            }
        }

        /// <summary>
        /// Called by ICUpdateTool. A null data value always produces the mode 1 message, whether
        /// the check was automatic or manual, because isAuto is not kept.
        /// </summary>
        private void ResponesCallback(dynamic data, string downlaodUrl, string webUrl)
        {
            if(data == null)
            {
                this.Dispatcher.Invoke(new Action(() => {
                    string str = App.Current.Resources.MergedDictionaries[0]["lang_appIsLatest2"].ToString().Replace("{app_name}", VLMainWindow.app_name);
                    checkUpdateAlert(str, 1);
                }));
                
                return;
            }

            // If data is non-null but either URL is empty, nothing is reported. UpdateInfoList =
            // data converts the dynamic value at run time, and that conversion throws unless the
            // value is a List<Hashtable>.
            if(!string.IsNullOrEmpty(downlaodUrl) && !string.IsNullOrEmpty(webUrl)) 
            {
                DownlaodUrl = downlaodUrl;
                WebUrl = webUrl; 
                UpdateInfoList = data;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    string str = string.Empty;

                    List<Hashtable> updateInfoList = UpdateInfoList;

                    if (updateInfoList.Count > 0)
                    {
                        string release_note = string.Empty;
                        char[] charsToTrim = { '\n', '\r', '\t', ' ' };
                        for (int i = 0; i < updateInfoList.Count; i++)
                        {
                            if(i == 0)
                            {
                                release_note = App.Current.Resources.MergedDictionaries[0]["lang_newerVerIsAvailable"].ToString().Replace("X.X.X.X", updateInfoList[i]["Version"].ToString()) + "\n";
                                release_note += App.Current.Resources.MergedDictionaries[0]["lang_ReleaseNotes"].ToString();
                                release_note += "\n";
                                release_note += updateInfoList[i]["ReleaseNote"].ToString().TrimEnd(charsToTrim);
                            }
                        }

                        str = release_note;
                    }
                    // An empty list still reports mode 2, but with an empty string.
                    checkUpdateAlert(str, 2);
                }));

            }
        }

        private void DownProgress(double value, bool isFinished)
        {
        }

        /// <summary>
        /// Acts only when the AutoUpdateAppName key exists. It deletes the file named there if that
        /// name is non-empty, records the new name, and asks the settings controller to save.
        /// </summary>
        private void DeleteFile(string downloadAppName)
        {
            if (VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.AutoUpdateAppName))
            {
                if (!string.IsNullOrEmpty(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.AutoUpdateAppName].ToString()))
                {
                    bool delete;
                    ICUpdateTool.DeleteFile(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.AutoUpdateAppName].ToString(), out delete);
                }
                VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.AutoUpdateAppName] = downloadAppName;
                VLSettingsController.SharedSettings.RequestSaveAppSettings(this);
            }
        }

    }
}
