/*
 * Maps a smartcard message type to the brush used to show it, and maps a brush back to a message
 * type. Each message type has its own settable brush property, with defaults set in the
 * constructor. Convert switches on the boxed enum value, and ConvertBack compares the incoming
 * brush by reference against the same properties. Because the class is also a markup extension
 * that returns itself, XAML can create it inline rather than through a resource.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows;

namespace Talrelia.Modules.PersonRegistrationModule
{
	public class MessageTypeToColourConverter : MarkupExtension, IValueConverter
	{
		public MessageTypeToColourConverter()
		{
			InsertColour = Brushes.Blue;
			ErrorColour = Brushes.Red;
			AlreadyIssuedColour = Brushes.Orange;
			DetailsMissingColour = Brushes.Orange;
			SuccessColour = Brushes.Green;
			ServicesErrorColour = Brushes.LightGray;
		}

		public Brush ErrorColour { get; set; }
		public Brush AlreadyIssuedColour { get; set; }
		public Brush DetailsMissingColour { get; set; }
		public Brush SuccessColour { get; set; }
		public Brush InsertColour { get; set; }

		public Brush ServicesErrorColour { get; set; }

		/// <summary>
		/// A null value, and any message type without its own case (Success included), falls
		/// through to SuccessColour. A non-null value that is not a boxed MessageType makes the
		/// unboxing cast throw.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				switch ((SmartcardMessageInfo.MessageType)value)
				{
					case SmartcardMessageInfo.MessageType.AlreadyIssued:
						return AlreadyIssuedColour;
					case SmartcardMessageInfo.MessageType.DetailsMissing:
						return DetailsMissingColour;
					case SmartcardMessageInfo.MessageType.Error:
						return ErrorColour;
					case SmartcardMessageInfo.MessageType.Insert:
						return InsertColour;
					case SmartcardMessageInfo.MessageType.ServicesError:
						return ServicesErrorColour;
				}
			}
			return SuccessColour;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				Brush colour = (Brush)value;
				// Checks run in this order, so when two properties hold the same brush the earlier
				// one wins. With the defaults, both AlreadyIssuedColour and DetailsMissingColour
				// are Orange, so Orange always maps back to AlreadyIssued. A brush matching no
				// property, or null, gives Success.
				if (colour == AlreadyIssuedColour)
				{
					return SmartcardMessageInfo.MessageType.AlreadyIssued;
				}
				else if (colour == DetailsMissingColour)
				{
					return SmartcardMessageInfo.MessageType.DetailsMissing;
				}
				else if (colour == ErrorColour)
				{
					return SmartcardMessageInfo.MessageType.Error;
				}
				else if (colour == InsertColour)
				{
					return SmartcardMessageInfo.MessageType.Insert;
				}
				else if (colour == ServicesErrorColour)
				{
					return SmartcardMessageInfo.MessageType.ServicesError;
				}
			}
			return SmartcardMessageInfo.MessageType.Success;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
	}
}
