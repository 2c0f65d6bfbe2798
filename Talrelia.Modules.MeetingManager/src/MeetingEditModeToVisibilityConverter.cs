/*
 * Maps a MeetingEditMode to a Visibility for bindings: Visible when the value equals VisibleValue,
 * otherwise FalseValue. Both are settable from XAML. Because the class is a markup extension that
 * returns itself, it can be written inline in a binding with no resource entry. Conversion is
 * one-way; converting back yields null.
 */
namespace Talrelia.Modules
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Value converter that converts MeetingEditMode to Visibility for use in converting between the viewmodel and the view
    /// </summary>
    public class MeetingEditModeToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MeetingEditModeToVisibilityConverter()
        {
            // Set default values to the "Visible" condition of Visibility.Visible occurs when EditMode = MeetingEditMode.None
            VisibleValue = MeetingEditMode.None;
            // With these defaults, EditMode None shows the element and any other mode collapses
            // it; setting FalseValue to Hidden keeps its layout space instead.
            FalseValue = Visibility.Collapsed;
        }



        #region MeetingEditModeToVisibilityConverter Properties

        /// <summary>
        /// Value that sets the Visible condition of this converter
        /// </summary>
        public MeetingEditMode VisibleValue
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
            // Unboxes without a type check, so a null or non-MeetingEditMode value makes the cast
            // throw. With the defaults, None gives Visible and any other mode gives Collapsed.
            return ((MeetingEditMode)value == VisibleValue) ? Visibility.Visible : FalseValue;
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
            // Returns this same instance to the markup, so the VisibleValue and FalseValue written
            // in that XAML are the ones Convert uses.
            return this;
        }

        #endregion
    }
}
