using System.Windows;
using System.Windows.Controls;

namespace Talrelia.SystemManager.AudioManager.View
{
	/// <summary>
	/// Interaction logic for AudioSlider.xaml
	/// </summary>
	public partial class AudioSlider : UserControl
	{
		public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(AudioSlider));
		public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(AudioSlider));
		public static readonly DependencyProperty TicksProperty =DependencyProperty.Register("Ticks", typeof(string), typeof(AudioSlider));
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(AudioSlider));

	    public AudioSlider()
		{
			InitializeComponent();
		}

		public int Maximum { get; set; }

		public int Minimum { get; set; }

		public string Ticks { get; set; }

		public int Value { get; set; }
	}
}
