/*
 * Turns a bound album solution file into its icon for WPF bindings: the file's album path goes to
 * the core's file icon lookup, and WPFHelper.GetImage converts the result. Conversion works one
 * way only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using RaltaTo.Core.Album;
using OblaTo.Classes;

namespace OblaTo.Controls
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class HeaderToImageConverter : IValueConverter
    {
        public static HeaderToImageConverter Instance = new HeaderToImageConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of another type makes this cast throw, and a null value fails at the
            // property access.
            SolutionFile file = (SolutionFile)value;
            return WPFHelper.GetImage(ZAlbumSolution.InternalApplication.Core.GetFileIcon(file.FromAlbumFilePath));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
