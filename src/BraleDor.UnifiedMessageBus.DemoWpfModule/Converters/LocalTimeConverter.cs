/*
 * WPF binding converter that shows DateTime values in local time and writes them back as UTC. Any
 * value that is not a DateTime, including null, is returned unchanged.
 */
using System;
using System.Windows.Data;
namespace BraleDor.UnifiedMessageBus.DemoWpfModule.Converters
{
    public class LocalTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var date = value as DateTime?;
            if (date.HasValue)
            {
                // Both Unspecified and Utc values are converted here, and ToLocalTime treats an
                // Unspecified value as UTC.
                if (date.Value.Kind != DateTimeKind.Local)
                {
                    return date.Value.ToLocalTime();
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var date = value as DateTime?;
            if (date.HasValue)
            {
                if (date.Value.Kind != DateTimeKind.Utc)
                {
                    return date.Value.ToUniversalTime();
                }
            }

            return value;
        }
    }
}
