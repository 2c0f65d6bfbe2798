/*
 * User control that exposes Minimum, Maximum, Ticks and Value as dependency properties so each can
 * be bound in XAML. The CLR properties do nothing beyond wrapping GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace Talrelia.SystemManager.AudioManager.View
{
	/// <summary>
	/// Interaction logic for AudioSlider.xaml
	/// </summary>
	public partial class AudioSlider : UserControl
	{
		/// <summary>
		/// Registered without metadata, so each property defaults to its type's default: 0 for the
		/// int properties and null for Ticks.
		/// </summary>
		public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(AudioSlider));
		public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(AudioSlider));
		public static readonly DependencyProperty TicksProperty =DependencyProperty.Register("Ticks", typeof(string), typeof(AudioSlider));
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(AudioSlider));

	    public AudioSlider()
		{
			InitializeComponent();
		}

		public int Maximum { get { return (int)GetValue(MaxProperty); } set { SetValue(MaxProperty, value); } }

		public int Minimum { get { return (int)GetValue(MinProperty); } set { SetValue(MinProperty, value); } }

		public string Ticks { get { return (string)GetValue(TicksProperty); } set { SetValue(TicksProperty, value); } }

		/// <summary>
		/// No coercion against Minimum or Maximum happens here, so any int is stored as given.
		/// </summary>
		public int Value { get { return (int)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
	}
}
