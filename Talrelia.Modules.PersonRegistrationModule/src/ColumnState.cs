/*
 * Holds the display state of one list column: its name, visibility, enabled flag and sort
 * direction. Each setter raises PropertyChanged so that bound UI can follow. Setting a sort
 * direction also passes it on to an optional CustomSorter.
 */
using System.ComponentModel;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class ColumnState : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _visible;
        private bool _enabled;
        private ListSortDirection? _sortDirection;

        /// <summary>
        /// New columns start visible and enabled. The sort direction is left null, which means the
        /// column is unsorted.
        /// </summary>
        public ColumnState()
        {
            _enabled = true;
            _visible = true;
        }

        public string Name { get; set; }
        public SortBase CustomSorter { get; set; }

        public ListSortDirection? SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                _sortDirection = value;
                // The sorter is updated before the event is raised, so listeners already see the
                // new direction on it. Null, meaning unsorted, is passed on too.
                if (CustomSorter != null)
                {
                    CustomSorter.SortDirection = value;
                }
                RaisePropertyChanged("SortDirection");
            }
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // There is no equality check, so the event is raised even when the value does not
                // change.
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // The event is null when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
