/*
 * Alternates between two colours on each conversion, flipping one static flag. The input value is
 * ignored, so the colour depends on the order of calls, not on an item's index.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace AppPos.Service
{
    public partial class IndexToColorConverter : IValueConverter
    {
        /// <summary>
        /// The flag is static, so every converter instance shares it. The first call flips it to
        /// false and returns OddColor, and the next returns EvenColor.
        /// </summary>
        public static  bool alt = true;
        public Color EvenColor { get; set; }
        public Color OddColor { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
          
                alt = !alt;

                if (alt)
                    return EvenColor;

                return OddColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
