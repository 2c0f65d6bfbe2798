/*
 * Maps a MeetingListMode to a Visibility for bindings: Visible when the bound value equals
 * VisibleValue, otherwise FalseValue. Both are settable in XAML. Returning itself as a markup
 * extension lets it be written inline inside a binding without declaring a resource. Only the
 * forward direction works; ConvertBack returns null.
 */
namespace Talrelia.Modules
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Value converter that converts MeetingListMode to Visibility for use in converting between the viewmodel and the view
    /// </summary>
    public class MeetingListModeToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MeetingListModeToVisibilityConverter()
        {
            // Set default values to the "Visible" condition of Visibility.Visible occurs when EditMode = MeetingListMode.None
            VisibleValue = MeetingListMode.None;
            // With these defaults, list mode None makes the element visible and every other mode
            // collapses it; Hidden here would reserve its space instead.
            FalseValue = Visibility.Collapsed;
        }

        #region MeetingListModeToVisibilityConverter Properties

        /// <summary>
        /// Value that sets the Visible condition of this converter
        /// </summary>
        public MeetingListMode VisibleValue
        {
            set;
            get;
        }

        /// <summary>
        /// Value that sets the not-visble condition of this converter
        /// </summary>
        public Visibility FalseValue
        {
            set;
            get;
        }
        #endregion

        #region IValueConverter methods

        /// <summary>
        /// Calculates the visibility based on EditMode
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes directly, so a bound value that is null or not a MeetingListMode throws.
            // With the defaults, None gives Visible and anything else gives Collapsed.
            return ((MeetingListMode)value == VisibleValue) ? Visibility.Visible : FalseValue;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Returns the converter when asked - "Share" the converter
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // The markup receives this very instance, so property values set on it in XAML are the
            // ones Convert compares against.
            return this;
        }

        #endregion
    }
}
