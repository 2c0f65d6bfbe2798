using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;

namespace Talrelia.CALExtensions
{
    // A view model whose menu entries go into a menu region.
    public interface IMenuModel
    {
        ObservableCollection<MenuComponent> MenuItems { get; }
    }

    // One menu entry: Items is its path of headers ("File", "Import"), the last being the entry itself.
    public class MenuComponent : INotifyPropertyChanged
    {
        private bool _isVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string[] Items { get; set; }

        public ICommand Command { get; set; }

        public object Parameter { get; set; }

        public bool IsCheckable { get; set; }

        // Bound, against DataContext, to the entry's IsChecked and IsEnabled.
        public Binding IsCheckedBinding { get; set; }

        public Binding IsEnabledBinding { get; set; }

        public object DataContext { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("IsVisible"));
                }
            }
        }
    }
}
