/*
 * Converts a bound file item to its icon for display in WPF. Convert casts the value to FileItem,
 * asks the core for that file's icon through ZLibrary's static InternalApplication, and turns the
 * result into an image with WPFHelper. Converting back is not supported.
 */
using System;
using System.Windows.Controls;
using ValraVo.ApplicationInterface;
using ValraVo;
using System.Windows;
using RaltaTo.Core.Utils;
using OblaTo.Classes;
using System.Windows.Data;
namespace OblaTo.Controls
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class HeaderToImageConverter_Library : IValueConverter
    {
        /// <summary>
        /// A single shared instance that markup can reference statically.
        /// </summary>
        public static HeaderToImageConverter_Library Instance =
                                           new HeaderToImageConverter_Library();

        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a FileItem throws InvalidCastException here.
            var file = (FileItem)value;
            return WPFHelper.GetImage(ZLibrary.InternalApplication.Core.GetFileIcon(file));

        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
