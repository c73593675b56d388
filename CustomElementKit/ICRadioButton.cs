/*
 * RadioButton subclass with no added members; the resolution panel builds these.
 */
using System.Windows.Controls;

namespace com.dormetro.windows.CustomElementKit
{
    public class ICRadioButton : RadioButton
    {
    }
}
