/*
 * An ICButton that adds a bindable IsAction flag, a dependency property that defaults to false. It
 * also nests FunctionIconType, which has four values.
 */
using System.Windows;
using com.dormetro.windows.CustomElementKit;

namespace com.dormetro.windows.VisualizerLTSE.CustomControlKit
{
    public class VLFunctionButton : ICButton
    {
        public enum FunctionIconType
        {
            Record,
            Stop,
            Pause,
            PauseOn
        }

        public bool IsAction
        {
            get { return (bool)GetValue(IsActionProperty); }
            set { SetValue(IsActionProperty, value); }
        }

        /// <summary>
        /// The owner type is VLFunctionButton, so this property is separate from
        /// VLActionMenuUserControl's property of the same name.
        /// </summary>
        public static readonly DependencyProperty IsActionProperty =
                DependencyProperty.Register("IsAction", typeof(bool),
                typeof(VLFunctionButton), new UIPropertyMetadata(false));
    }
}
