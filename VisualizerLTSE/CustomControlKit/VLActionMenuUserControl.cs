/*
 * A UserControl base class that adds one bindable flag, IsAction. It is a dependency property that
 * defaults to false, and its CLR wrapper just forwards to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.VisualizerLTSE.CustomControlKit
{
    public class VLActionMenuUserControl : UserControl
    {
        public bool IsAction
        {
            get { return (bool)GetValue(IsActionProperty); }
            set { SetValue(IsActionProperty, value); }
        }

        public static readonly DependencyProperty IsActionProperty =
                DependencyProperty.Register("IsAction", typeof(bool),
                typeof(VLActionMenuUserControl), new UIPropertyMetadata(false));
    }
}
