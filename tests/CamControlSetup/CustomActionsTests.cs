using System;
using System.IO;
using CamControlSetupCustomAction;
using Microsoft.Deployment.WindowsInstaller;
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
    }
}
