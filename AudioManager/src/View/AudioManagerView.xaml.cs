/*
 * Code-behind for a user control whose view model is simply its DataContext; reading ViewModel
 * returns null when the DataContext holds another type.
 */
using System.Windows.Controls;
using Talrelia.SystemManager.AudioManager.ViewModel;

namespace Talrelia.SystemManager.AudioManager.View
{
	/// <summary>
	/// Interaction logic for AudioManagerView.xaml
	/// </summary>
	public partial class AudioManagerView : UserControl, IAudioManagerView
    {
		public AudioManagerView()
		{
		    InitializeComponent();
		}

	    public IAudioManagerViewModel ViewModel
	    {
	        get { return this.DataContext as IAudioManagerViewModel; }
	        set { this.DataContext = value; }
	    }
	}
}
