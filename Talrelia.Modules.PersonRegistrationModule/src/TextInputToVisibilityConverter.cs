/*
 * Decides from two bound booleans whether an element is shown. The first value means the text box
 * has text; the second, when true, hides the element. Only Visible or Collapsed is returned.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Talrelia.Modules.PersonRegistrationModule
{
	public class TextInputToVisibilityConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Collapsed is returned only when both values are bool and either the second is true
			// or the first is false. For example, (true, false) gives Visible, and (false, false)
			// or (true, true) give Collapsed. Non-bool values give Visible. Fewer than two values
			// throw.
			if(values[0] is bool && values[1] is bool)
			{
				bool textBoxHasNoText=!(bool)values[0];
				if((bool)values[1]||textBoxHasNoText)
				{
					return Visibility.Collapsed;
				}
			}
			return Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
