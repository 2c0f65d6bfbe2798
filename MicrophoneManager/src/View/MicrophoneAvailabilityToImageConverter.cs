/*
 * Turns a bool microphone-in-use flag into one of two cached images for a WPF binding: true gives
 * the in-use picture and false the available one.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MicrophoneManager.View
{
    public class MicrophoneAvailabilityToImageConverter : IValueConverter
    {
        private static readonly BitmapImage _microphonesAvailableImage;
        private static readonly BitmapImage _microphoneInUseImage;

        /// <summary>
        /// Both images load once, from pack URIs into this assembly's View/Resources folder, and
        /// are shared by every converter instance.
        /// </summary>
        static MicrophoneAvailabilityToImageConverter()
        {
            _microphonesAvailableImage = new BitmapImage(new Uri("pack://application:,,,/MicrophoneManager;component/View/Resources/mic_Available.png"));
            _microphoneInUseImage = new BitmapImage(new Uri("pack://application:,,,/MicrophoneManager;component/View/Resources/MicrophoneInUse.png"));
        }

        #region IValueConverter

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            const bool inUse = true;
            // The value is cast straight to bool, so the bound source has to supply a bool.
            bool val = (bool)value;
            if( val == !inUse )
            {
                return _microphonesAvailableImage;
            }
            else if( val == inUse )
            {
                return _microphoneInUseImage;
            }
            return null;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Reverse conversion always yields null; only the bool-to-image direction carries
            // meaning.
            return null;
        }

        #endregion
    } 
}
