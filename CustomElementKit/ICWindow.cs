/*
 * Window subclass with no members of its own.
 */
using System.Windows;

namespace com.dormetro.windows.CustomElementKit
{
    public class ICWindow : Window
    {
    }
}
