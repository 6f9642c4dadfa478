using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SpeedMonitor
{
    /// <summary>
    /// Shows a history queue as its average in whole ms for the "Last 10", "Last 100" and
    /// "Last 1000" columns, leaving out the -1 of failed tries; empty when there is no time.
    /// </summary>
    public class AverageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToArray copies the queue, which a response callback may be filling meanwhile.
            var times = ((Queue<int>)value).ToArray().Where(t => t != -1).ToArray();
            if (times.Length == 0) return "";
            return ((int)Math.Round(times.Average())).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
