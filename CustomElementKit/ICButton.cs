/*
 * Button subclass with a ContentStyle dependency property, horizontal or vertical, that styles and
 * bindings can read and set.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.CustomElementKit
{
    public class ICButton : Button
    {
        public ICContentMode.ICContentStyle ContentStyle
        {
            get { return (ICContentMode.ICContentStyle)GetValue(ContentStyleProperty); }
            set { SetValue(ContentStyleProperty, value); }
        }

        /// <summary>
        /// Registered with ICContentStyle_Horizontal as the default, so a button that is never
        /// given a style reads as horizontal.
        /// </summary>
        public static readonly DependencyProperty ContentStyleProperty =
                DependencyProperty.Register("ContentStyle", typeof(ICContentMode.ICContentStyle),
                typeof(ICButton), new UIPropertyMetadata(ICContentMode.ICContentStyle.ICContentStyle_Horizontal));
    }
}
