using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using com.dormetro.windows.MVVMKit;
using com.dormetro.windows.VisualizerLTSE.MainWindowController;
using com.dormetro.windows.VisualizerLTSE.MessageController;
using com.dormetro.windows.VisualizerLTSE.VLToolKit;

namespace com.dormetro.windows.VisualizerLTSE.SettingsKit
{
    /// <summary>
    /// About page view model: the program's name and version, and the update check, whose answer
    /// is shown in a message over the About window.
    /// </summary>
    public class VLAboutViewModel
    {
        public ICommand CheckUpdateClick { get; set; }
        public ICommand CloseClick { get; set; }

        /// <summary>
        /// The VLAboutWindow that shows this model.
        /// </summary>
        public object owner;
        private object aboutParent;

        public VLAboutViewModel()
        {
            CheckUpdateClick = new ICRelayCommand(CheckUpdateAction);
            CloseClick = new ICRelayCommand((parameter) => VLMainController.SharedController.AboutAction(this, aboutParent, false));
        }

        public string AppName
        {
            get { return VLMainWindow.app_name; }
        }

        public string Version
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
        }

        /// <summary>
        /// Probes the user's rights (IsAdministrator) and asks for the newest version.
        /// </summary>
        private void CheckUpdateAction(object parameter)
        {
            VLUpdateController.ShareUpdateController.CheckAdministrator();
            VLUpdateController.ShareUpdateController.CheckUpdatInfo(this, false);
        }

        public void InitializeAboutViewModel(object sender, object parent)
        {
            aboutParent = parent;
            VLUpdateController.ShareUpdateController.checkUpdateAlert = new VLUpdateController.delegateCheckUpdateAlert(ShowUpdateAlert);
        }

        private void ShowUpdateAlert(string str, int displayMode)
        {
            Hashtable data = new Hashtable
            {
                { VLMainController.CommonString.MessageTitle, AppName },
                { VLMainController.CommonString.Message, str },
                { VLMainController.CommonString.MessageMode, VLMessageBoxViewModel.MessageMode.Message }
            };
            VLMainController.SharedController.MessageAction(this, owner, data);
        }
    }
}
