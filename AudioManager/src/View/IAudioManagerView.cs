/*
 * Contract through which a view model attaches itself to its view.
 */
using System.Windows;
using Talrelia.SystemManager.AudioManager.ViewModel;

namespace Talrelia.SystemManager.AudioManager.View
{
	public interface IAudioManagerView
	{
		IAudioManagerViewModel ViewModel { get; set; }
	}
}
