/*
 * Turns a handset's boolean in-use flag into the localized Yes or No text for one-way bindings.
 * Null gives an empty string. It derives from MarkupExtension and returns itself, so XAML can
 * create it inline without a resource entry.
 */
using System;
using System.Windows.Data;
using Talrelia.SystemManager.HandsetManager.Properties;
using System.Windows.Markup;

namespace Talrelia.SystemManager.HandsetManager.Converters
{
    [ValueConversion(typeof(bool), typeof(string))]
    public class HandsetInUseToResourceConverter : MarkupExtension, IValueConverter
    {
        #region IValueConverter Members


        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            // True gives the Yes text and false gives the No text. A non-null value that is not a
            // bool throws InvalidCastException.
            return (((bool)value) == false) ? Resources.No : Resources.Yes;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // not used in 1 way data conversion
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion
    }
}
