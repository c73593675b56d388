/*
 * Windows Installer custom actions. One reads an install folder and a .NET release value from the
 * machine registry, and launches a bundled setup program from that folder unless the release check
 * passes. One deletes a startup shortcut, and one writes the accepted license version to the
 * registry with a cmd.exe reg add command. None of them returns Failure, and they share only the
 * appName constant.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace CamControlSetupCustomAction
{
    public class CustomActions
    {
        /// <summary>
        /// Base name of the shortcut that RemoveFiles looks for, as CamControl.lnk.
        /// </summary>
        private const string appName = "CamControl";

        [CustomAction]
        public static ActionResult InstallThirdPartyTool(Session session)
        {
            string Installfolder = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DORMETRO\CamControl", "InstallLocation", "").ToString();
            bool idFramework451Installed = false;
            try
            {
                // A missing or non-int value makes the cast throw, and the catch leaves the flag
                // false, so the setup program is launched. For example, a Release of 378675 or
                // higher skips the launch.
                idFramework451Installed = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 0) >= 378675;
            }
            catch (Exception)
            { }


            if (!idFramework451Installed)
            {
                // Start does not wait for the setup program to exit, and Success is returned
                // whatever its outcome.
                using (var p = new Process())
                {
                    // The runas verb only takes effect because UseShellExecute is true.
                    p.StartInfo.Verb = "runas";
                    p.StartInfo.FileName = Installfolder + @"\NDP451-KB2858728-x86-x64-AllOS-ENU.exe";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.Arguments = "/passive /norestart";
                    p.Start();
                }
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RunOnStartup(Session session) {
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RemoveFiles(Session session)
        {
            string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), string.Format(@"{0}.lnk", appName));
            // Any deletion error is swallowed, so removal carries on.
            try
            {
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
            }
            catch
            {
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult AcceptEULA(Session session)
        {
            // Acts only when ACCEPTEULA is exactly "1"; if APP_VERSION is absent, nothing is
            // written.
            if (session.CustomActionData.ContainsKey("ACCEPTEULA") && session.CustomActionData["ACCEPTEULA"].ToString() == "1")
            {
                using (var p = new Process())
                {
                    if (session.CustomActionData.ContainsKey("APP_VERSION"))
                    {
                        var app_version = session.CustomActionData["APP_VERSION"].ToString();
                        // Embedded quotes are stripped before wrapping so the version stays one
                        // argument; for example, 1.2"3 becomes "1.23".
                        var quoted_version = "\"" + app_version.Replace("\"", string.Empty) + "\"";
                        p.StartInfo.Verb = "runas";
                        p.StartInfo.FileName = "cmd.exe";
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardInput = true;
                        p.StartInfo.RedirectStandardOutput = true;
                        p.StartInfo.RedirectStandardError = true;
                        p.StartInfo.CreateNoWindow = true;
                        // On AMD64 the batch if writes under WOW6432Node, so the value lands in
                        // the 32-bit registry view either way.
                        var cmd = @"@if ""%PROCESSOR_ARCHITECTURE%""==""AMD64"" (reg add ""HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\DORMETRO\CamControl\Settings"" /v ""AcceptEULAVersion"" /d " + quoted_version + @" /t REG_SZ /f) else (reg add ""HKEY_LOCAL_MACHINE\SOFTWARE\DORMETRO\CamControl\Settings"" /v ""AcceptEULAVersion"" /d " + quoted_version + @" /t REG_SZ /f)";
                        p.StartInfo.Arguments = string.Format("/c {0}", cmd);
                        p.Start();
                    }
                }
            }

            return ActionResult.Success;
        }
    }
}
