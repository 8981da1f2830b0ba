/*
 * WPF value converter that returns .0001 for null or for values whose text doesn't parse as a
 * double; ConvertBack passes values through unchanged.
 */
using System;
using System.Windows.Data;

namespace BrinoRix
{
    public class IsNullConverter : IValueConverter
    {
        #region Methods 

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A numeric value comes back as the original object, not the parsed double.
            if (value == null || !Double.TryParse(value.ToString(), out _)) return .0001;

            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }


}
