/*
 * Turns a handset's boolean connection flag into the localized Connected or Disconnected text for
 * one-way bindings, and returns an empty string for null. It derives from MarkupExtension and
 * returns itself, so XAML can create it inline.
 */
using System;
using System.Windows.Data;
using Talrelia.SystemManager.HandsetManager.Properties;
using System.Windows.Markup;

namespace Talrelia.SystemManager.HandsetManager.Converters
{
    [ValueConversion(typeof(bool), typeof(string))]
    public class HandsetConnectedToResourceConverter : MarkupExtension, IValueConverter
    {
        #region IValueConverter Members


        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty; 

            // True gives Connected and false gives Disconnected. A non-null value that is not a
            // bool throws InvalidCastException.
            return (((bool)value) == false) ? Resources.Disconnected : Resources.Connected;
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
