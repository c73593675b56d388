using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using com.dormetro.windows.CamControl;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using Xunit;

namespace com.dormetro.Tests.CamControl
{
    /// <summary>
    /// The light and focus buttons of CamControl (an internal class, reached by reflection). No camera of the kit has
    /// the Light capability and the UVC focus calls need a WPF Dispatcher, so the camera is a small one that keeps
    /// its light and autofocus and, like a device, posts LightStatusChanged. (The focus panel,
    /// CCManualFocusControllerViewModel, holds a WPF Thickness and does not load under Mono.)
    /// </summary>
    [Collection("DirectShow devices")]
    public class CCAppendFunctionControllerViewModelTests
    {
        private class ButtonCamera : ICCamera
        {
            public readonly List<string> Calls = new List<string>();
            private bool _autoFocus;

            public ButtonCamera()
            {
                SupportCapability[Capability.Focus] = true;
                SupportCapability[Capability.Light] = true;
            }

            public override CommandReturnValue getAutoFocus(out bool value) { value = _autoFocus; return CommandReturnValue.Successed; }
            public override CommandReturnValue setAutoFocus(bool value) { _autoFocus = value; Calls.Add("autofocus " + value); return CommandReturnValue.Successed; }
            public override CommandReturnValue startFocus() { Calls.Add("focus"); return CommandReturnValue.Successed; }

            public override CommandReturnValue setLight(bool value)
            {
                Calls.Add("light " + value);
                NSNotificationCenter.defaultCenter.postNotification("LightStatusChanged", this, new Hashtable { { "Camera", this }, { "LightStatus", value } });
                return CommandReturnValue.Successed;
            }
        }

        [Fact]
        public void ButtonsSwitchTheLightAndStartAnAutofocusPass()
        {
            var camera = new ButtonCamera();
            object buttons = Activator.CreateInstance(typeof(CCExpusureControllerViewModel).Assembly.GetType("com.dormetro.windows.CamControl.AppendFunctionKit.CCAppendFunctionControllerViewModel"));
            buttons.GetType().GetMethod("InitializeAppendFunctionViewModel").Invoke(buttons, new object[] { camera });
            Func<string, ICommand> button = name => (ICommand)buttons.GetType().GetProperty(name).GetValue(buttons);

            button("LightButtonClick").Execute(null);
            button("LightButtonClick").Execute(null);
            button("FocusButtonClick").Execute(null);
            button("FocusButtonClick").Execute(null);

            Assert.Equal(new[] { "light True", "light False", "autofocus True", "focus", "focus" }, camera.Calls);
        }
    }
}
