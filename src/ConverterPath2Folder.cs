/*
 * Binding converter that shows only the folder part of a path string. Non-string values give null,
 * and converting back returns the value unchanged.
 */
using System;
using System.Windows.Data;
using System.IO;

namespace YTDLUI
{
    public class ConverterPath2Folder : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return Path.GetDirectoryName(value as string);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
