/*
 * View model for reindexing handsets. The constructor sets itself as the view's ViewModel and
 * keeps the parent view model. The caller fills Handsets, and the command then asks the parent to
 * give each handset a consecutive index, starting at StartIndex, in collection order. StartIndex
 * and StatusMessage raise change notifications, and Handsets does not.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Presentation.Commands;

using Talrelia.MVVM;
using Talrelia.SystemManager.HandsetManager.View;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public class ReindexHandsetsViewModel : ViewModelBase, IReindexHandsetsViewModel, IDisposable
    {
        #region Fields

        DelegateCommand<object> reindexHandsetsCommand;

        private ObservableCollection<HandsetViewModel> _handsets;
        private IHandsetManagerViewModel _parentVM;

        /// <summary>
        /// Numbering starts at 1 unless the view binds another value.
        /// </summary>
        private int _startIndex = 1;
        private string _statusMessage = String.Empty;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ReindexHandsetsViewModel"/> class.
        /// </summary>
        /// <param name="view">The reindex handsets view.</param>
        /// <param name="parentVM">The parent handset manager view model.</param>
        public ReindexHandsetsViewModel(IReindexHandsetsView view, IHandsetManagerViewModel parentVM)
        {
            View = view;
            // Links the view back to this instance, so the view passed in must not be null.
            View.ViewModel = this;
            _parentVM = parentVM;
        }

        #endregion

        #region Properties

        public ObservableCollection<HandsetViewModel> Handsets
        {
            get { return _handsets; }
            // Raises no PropertyChanged, so bindings on Handsets do not refresh when it is
            // replaced.
            set { _handsets = value; }
        }

        public int StartIndex
        {
            get
            {
                return _startIndex;
            }
            set
            {
                _startIndex = value;
                OnPropertyChanged("StartIndex");
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public ICommand ReindexHandsetsCommand
        {
            get
            {
                if (reindexHandsetsCommand == null)
                {
                    // Created on first read and reused after that; no can-execute delegate is
                    // given.
                    reindexHandsetsCommand = new DelegateCommand<object>(ReindexHandsets);
                }
                return reindexHandsetsCommand;
            }
        } 

        /// <summary>
        /// Returns the user control view.
        /// </summary>
        public IReindexHandsetsView View { get; set; }

        #endregion

        public void Dispose()
        {
        }

        private void ReindexHandsets(object param)
        {
            // Handsets must be set before this runs. With StartIndex 5 and three handsets, they
            // get 5, 6 and 7 in enumeration order.
            int i = StartIndex;
            foreach (HandsetViewModel handsetVM in _handsets)
            {
                // Post-increment hands out the current index, then advances it for the next
                // handset.
                _parentVM.RequestReindex((uint)handsetVM.HandsetId, i++);
            }
        }
    }
}
