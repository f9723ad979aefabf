using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelectDevices
{
    public class IsInstalledBoldConverter : IMultiValueConverter
    {
        /// <summary>
        /// Both values must be strings, and the text is bold only when they are equal. Null, unset
        /// bindings or other types fall back to Normal. At least two values are required.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is string && values[1] is string)
            {
                var isInstalled = (string) values[0];
                var correctApoType = (string) values[1];

                return isInstalled == correctApoType ? FontWeights.Bold : FontWeights.Normal;
            }
            else
                return FontWeights.Normal;
        }

        /// <summary>
        /// The converter is for one-way bindings only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
