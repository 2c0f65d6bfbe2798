/*
 * Holds the settings of a busy overlay as dependency properties, each with a plain property over
 * GetValue and SetValue so that XAML bindings and styles can set them. IsLoading is the only
 * property with a change callback: true makes the control Visible and false makes it Collapsed, so
 * it takes no layout space while idle. The string and brush properties are only stored here, and
 * nothing in this class reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Talrelia.Xaml
{
    // A busy overlay: a spinner with a message and a sub-message, shown while IsLoading is true.
    // Alignment and the colours are given as names ("Center", "White").
    public partial class LoadingPanel : UserControl
    {
        public static readonly DependencyProperty MessageProperty = Register<string>("Message", string.Empty);
        public static readonly DependencyProperty SubMessageProperty = Register<string>("SubMessage", string.Empty);
        public static readonly DependencyProperty AlignmentProperty = Register<string>("Alignment", "Center");
        public static readonly DependencyProperty TextColourProperty = Register<string>("TextColour", "White");
        public static readonly DependencyProperty SpinnerColourProperty = Register<string>("SpinnerColour", "White");
        /// <summary>
        /// The null default is allowed because SolidColorBrush is a reference type, so the brush
        /// reads as null until something sets it.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty = Register<SolidColorBrush>("BackgroundBrush", null);
        /// <summary>
        /// The callback runs only when the value changes, so setting false on the default false
        /// does nothing, and the control keeps the Visibility its markup gives until IsLoading
        /// first becomes true.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoadingPanel),
            new PropertyMetadata(false, (d, e) => ((LoadingPanel)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public LoadingPanel()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string SubMessage
        {
            get { return (string)GetValue(SubMessageProperty); }
            set { SetValue(SubMessageProperty, value); }
        }

        public string Alignment
        {
            get { return (string)GetValue(AlignmentProperty); }
            set { SetValue(AlignmentProperty, value); }
        }

        public string TextColour
        {
            get { return (string)GetValue(TextColourProperty); }
            set { SetValue(TextColourProperty, value); }
        }

        public string SpinnerColour
        {
            get { return (string)GetValue(SpinnerColourProperty); }
            set { SetValue(SpinnerColourProperty, value); }
        }

        public SolidColorBrush BackgroundBrush
        {
            get { return (SolidColorBrush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// Uses typeof(T) as the property type and LoadingPanel as the owner, and adds no callback,
        /// so these properties react to nothing on change.
        /// </summary>
        private static DependencyProperty Register<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(LoadingPanel), new PropertyMetadata(defaultValue));
        }
    }
}
