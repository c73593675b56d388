/*
 * Turns a message box mode into a Visibility, so one element shows for the Wireless mode and
 * another for every other mode, chosen by the converter parameter.
 */
using System;
using MessageMode = com.dormetro.windows.VisualizerLTSE.MessageController.VLMessageBoxViewModel.MessageMode;
using System.Windows.Data;
using System.Windows;

namespace com.dormetro.windows.VisualizerLTSE.CustomControlKit
{
    public class VLMessageBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;

            if (value != null)
            {
                // The mode name is parsed ignoring case, so both "wireless" and
                // MessageMode.Wireless match; a name outside the enum throws.
                MessageMode mode = (MessageMode)Enum.Parse(typeof(MessageMode), value.ToString(), true);

                if (mode != MessageMode.Wireless)
                {
                    // Example: a non-Wireless mode with the parameter "Message" gives Visible,
                    // while "Wireless" or null gives Collapsed; a null value always stays
                    // Collapsed.
                    visibility = (parameter != null && parameter.ToString() == "Message") ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    visibility = (parameter != null && parameter.ToString() == "Wireless") ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
