using com.dormetro.windows.AppKit;
using com.dormetro.windows.VisualizerLTSE.MainWindowController;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.CodeDom.Compiler;
using Microsoft.Win32;

namespace com.dormetro.windows.VisualizerLTSE
{
    /// <summary>Interaction logic for App.xaml</summary>
    public class App : System.Windows.Application
    {
        private String app_version = "";
        /// <summary>
        /// Idetify user lanugage in this computer from registry then change the content language
        /// </summary>
        public void GetLanguageDictionary()
        {
            string regKey = @"HKEY_CURRENT_USER\Software\DORMETRO\" + ProjectInfo.prjName;
            Object regResult = Microsoft.Win32.Registry.GetValue(regKey, "language", "");

            if (((String)regResult) == "")
            {  //set the default language to en-US if not lang registry exist.
                regResult = "en-US";
                Microsoft.Win32.Registry.SetValue(regKey, "language", regResult);
            }

            //get lanugage info
            String userCurrLang;
            System.Windows.ResourceDictionary rd = new ResourceDictionary();

            userCurrLang = (String)regResult;
            switch (userCurrLang)
            {
                case "en":
                case "en-US":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_en.xaml"); break;
                case "zh-tw":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_zh-tw.xaml"); break;
                case "zh-cn":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_zh-cn.xaml"); break;
                case "ja":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_ja.xaml"); break;
                case "fr":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_fr.xaml"); break;
                case "de":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_de.xaml"); break;
                case "es":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_es.xaml"); break;
                case "it":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_it.xaml"); break;
                case "nl":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_nl.xaml"); break;
                case "ko":
                    rd.Source = new Uri("pack://application:,,,/lang/lang_ko.xaml"); break;
                default:
                    rd.Source = new Uri("pack://application:,,,/lang/lang_en.xaml"); break;
            }
            if (base.Resources.MergedDictionaries.Count > 0 && base.Resources.MergedDictionaries[0].Source.OriginalString.Contains("lang/lang_"))
            {
                base.Resources.MergedDictionaries[0].Source = rd.Source;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (VLMainWindow.myNLog == null)
            {
                VLMainWindow.myNLog = NLog.LogManager.GetLogger("-MainWindow-");
            }
            VLMainWindow.myNLog.Debug(sender.ToString() + "\n" + e.ExceptionObject.ToString());
        }

        private void UnhandledDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (VLMainWindow.myNLog == null)
            {
                VLMainWindow.myNLog = NLog.LogManager.GetLogger("-MainWindow-");
            }
            VLMainWindow.myNLog.Debug(sender.ToString() + "\n" + e.Exception.ToString());
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(UnhandledDispatcherException);

            try
            {
                /*
                 * Call the GetLanguageDictionary function to identify terminal language.
                */
                GetLanguageDictionary();

                app_version = System.Reflection.Assembly.GetExecutingAssembly().Location;
                app_version = System.Diagnostics.FileVersionInfo.GetVersionInfo(app_version).FileVersion;
                app_version = app_version.ToString();

                string reg_version = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\DORMETRO\" + ProjectInfo.prjName;//for x64
                object EULA_reg = Microsoft.Win32.Registry.GetValue(reg_version, "eula_accept_version", null);
                if (EULA_reg != null)
                {
                    if (((string)EULA_reg) == app_version)
                    {
                        EULA_result(true);
                        return;
                    }
                }


                reg_version = @"HKEY_CURRENT_USER\SOFTWARE\DORMETRO\" + ProjectInfo.prjName;//for user
                object EULA_reg_user = Microsoft.Win32.Registry.GetValue(reg_version, "eula_accept_version", null);
                if (EULA_reg_user == null || ((string)EULA_reg_user) != app_version)
                {
                    EULA_Window eula_w = new EULA_Window();
                    eula_w.Show();
                    eula_w.Activate();
                    eula_w.Topmost = true;
                    eula_w.eula_result = new EULA_Window.deleEULA_result(this.EULA_result);
                }
                else
                {
                    initApp();
                }
            }
            catch (Exception)
            {
                Shutdown();
            }
        }

        private void EULA_result(bool accept)
        {
            if (accept)
            {
                string reg_version = @"HKEY_CURRENT_USER\SOFTWARE\DORMETRO\" + ProjectInfo.prjName;
                Microsoft.Win32.Registry.SetValue(reg_version, "eula_accept_version", app_version);
                initApp();
            }
            else
            {
                Environment.Exit(110);
            }
        }

        private void initApp()
        {
            ICWpfSingleApplication.RegistryApplication(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, this);
            
            //To judge if any process is already running.
            int countTasks = 0;
            foreach (Process p in Process.GetProcesses())
            {
                //To calculate for how many process run.
                if (p.ProcessName == System.Reflection.Assembly.GetExecutingAssembly().GetName().Name)
                {
                    countTasks++;
                }
                p.Dispose();
            }
            bool runOnSameProess = false;
            //Only one instance of the application may run.
            if (countTasks > 1)
            {
                Shutdown();
            }
            else
            {
                //Check if .net framwork has installed.
                bool isInstalled = false;
                try
                {
                    RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
                    string fv = Microsoft.Win32.Registry.GetValue(rk.Name, "Install", "").ToString();
                    rk.Close();
                    isInstalled = runOnSameProess = (fv == "1");
                }
                catch (Exception)
                {
                    Shutdown();
                }
                if (!isInstalled)
                {
                    MessageBox.Show("Please make sure the system have .net framwork 4.5", string.Format("{0} Oops!!", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name), MessageBoxButton.OK, MessageBoxImage.Hand);
                    Shutdown();
                }
            }
            if (runOnSameProess)
            {
                base.OnStartup(null);
                VLMainController.SharedController.StartApplication();
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/VisualizerLTSE;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [STAThread]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private bool _contentLoaded;
    }
}
