/*
 * Runs two installer custom actions against the local machine, each with a null session, and
 * checks both the Success result and the side effect: RemoveFiles must delete CamControl.lnk from
 * the Startup folder, and InstallThirdPartyTool must start the framework setup it finds under the
 * registered InstallLocation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CamControlSetupCustomAction;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Xunit;

namespace com.dormetro.Tests.CamControlSetup
{
    public class CustomActionsTests
    {
        [Fact]
        public void RemoveFilesDeletesTheStartupShortcut()
        {
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "CamControl.lnk");
            File.WriteAllText(shortcut, "");

            Assert.Equal(ActionResult.Success, CustomActions.RemoveFiles(null));
            Assert.False(File.Exists(shortcut));
        }

        [Fact]
        public void InstallThirdPartyToolStartsTheFrameworkSetupOn45()
        {
            // Mono's own registry; the framework setup is a script that leaves a mark.
            string folder = Path.Combine(Path.GetTempPath(), "CamControlSetup");
            string mark = Path.Combine(folder, "started");
            string setup = Path.Combine(folder, "NDP451-KB2858728-x86-x64-AllOS-ENU.exe");
            Directory.CreateDirectory(folder);
            // A mark left by an earlier run would let the wait below pass without the setup ever
            // starting.
            File.Delete(mark);
            File.WriteAllText(setup, "#!/bin/sh\ntouch " + mark + "\n");
            // chmod makes the script executable, so starting the setup file runs it.
            Process.Start("chmod", "+x " + setup).WaitForExit();
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DORMETRO\CamControl").SetValue("InstallLocation", folder);
            RegistryKey framework = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
            // Install 1 with Release 378389 is the framework state that the test name calls 4.5,
            // the case in which the action is expected to start the setup.
            framework.SetValue("Install", 1);
            framework.SetValue("Release", 378389);
            try
            {
                Assert.Equal(ActionResult.Success, CustomActions.InstallThirdPartyTool(null));
                // The action need not wait for the setup, so the test polls up to 5 seconds for
                // the mark.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(mark), 5000));
            }
            finally
            {
                // With false, a key that is already gone does not throw, so cleanup cannot mask
                // the test's own failure.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DORMETRO\CamControl", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup", false);
            }
        }
    }
}
