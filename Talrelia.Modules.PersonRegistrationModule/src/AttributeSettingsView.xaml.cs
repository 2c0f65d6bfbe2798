/*
 * Code-behind for the attribute settings view, plus a one-way WPF value converter that lets a
 * binding show one dynamic attribute column.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public partial class AttributeSettingsView : UserControl
    {
        public AttributeSettingsView()
        {         
            InitializeComponent();
        }
    }


    public class ColumnStateSelector : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object columnName, System.Globalization.CultureInfo culture)
        {
            // Expects a PersonEditorViewModel as the value and an action name as the parameter,
            // and returns that person's response text or null.
            return ((PersonEditorViewModel)value).GetAttributeValue((string)columnName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
