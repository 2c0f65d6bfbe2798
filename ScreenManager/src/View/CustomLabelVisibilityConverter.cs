/*
 * Binding converter that shows an element only when the bound link menu description is Custom, and
 * collapses it for every other value. Because it derives from MarkupExtension and ProvideValue
 * returns itself, XAML can create it inline without a resource entry.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using System.Windows;
using ConnectorScreenManagementAPI;

namespace ScreenManager.View
{
    public class CustomLabelVisibilityConverter : MarkupExtension, IValueConverter
    {
        public CustomLabelVisibilityConverter()
        {

        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed LinkMenuDescriptionType; any other value fails this
            // cast.
            LinkMenuDescriptionType linkMenuDescription = (LinkMenuDescriptionType)value;
            if (linkMenuDescription == LinkMenuDescriptionType.Custom)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

}
