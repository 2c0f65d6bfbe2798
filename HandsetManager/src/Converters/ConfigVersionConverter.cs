/*
 * Formats a configuration version string for display. Null becomes an empty string, an empty
 * string becomes the localized no-config text, and any other string passes through unchanged. The
 * class is internal, so only XAML and code in this assembly can use it.
 */
using System;
using System.Windows.Data;
using Talrelia.SystemManager.HandsetManager.Properties;
using System.Windows.Markup;

namespace Talrelia.SystemManager.HandsetManager.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    class ConfigVersionConverter : MarkupExtension, IValueConverter
    {
        #region IValueConverter Members


        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            if ( value == null )
                return string.Empty;

            // The cast assumes a string, so any other non-null type throws InvalidCastException.
            if ( (string)value == string.Empty )
            {
                return Resources.NoConfig;
            }

            return value;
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
