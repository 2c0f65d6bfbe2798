/*
 * Backs one slider whose Minimum, Maximum and Ticks raise PropertyChanged. The Value setter raises
 * nothing and instead restarts the timer passed in, which the owning view model shares across
 * sliders to send settings after a pause. Incoming values are written to the public _value field
 * and announced through TriggerOnValuePropertyChanged, which bypasses the timer.
 */
using Talrelia.MVVM;
using System.Windows.Threading;

namespace Talrelia.SystemManager.AudioManager.ViewModel
{
	public class SliderControlViewModel : ViewModelBase
	{
		private int _minimum;
		private DispatcherTimer _delayedUpdateTimer;
		/// <summary>
		/// Public so the owner can apply remote values without going through the Value setter and
		/// starting a send.
		/// </summary>
		public int _value = 10;
		private int _maximum = 10;
		double[] _ticks = new double[] { 0.0, 1.0, 2.0, 3.0, 4.0, 5.0, 6.0, 7.0, 8.0, 9.0, 10.0 };

		public SliderControlViewModel(DispatcherTimer delayedUpdateTimer)
		{
			_delayedUpdateTimer = delayedUpdateTimer;
		}

		public void TriggerOnValuePropertyChanged()
		{
			base.OnPropertyChanged("Value");
		}

		public int Value
		{
			get
			{
				return _value;
			}

			// Raises no change notification, so the bound control is refreshed only when the owner
			// calls TriggerOnValuePropertyChanged.
			set
			{
				_value = value;
				_delayedUpdateTimer.Stop();
				_delayedUpdateTimer.Start();
			}
		}

		public int Minimum
		{
			get
			{
				return _minimum;
			}

			set
			{
				_minimum = value;
				base.OnPropertyChanged("Minimum");
			}
		}

		public int Maximum
		{
			get
			{
				return _maximum;
			}

			set
			{
				_maximum = value;
				base.OnPropertyChanged("Maximum");
			}
		}

		public double[] Ticks
		{
			get
			{
				return _ticks;
			}
			set
			{
				_ticks = value;
				base.OnPropertyChanged("Ticks");
			}
		}
	}
}
