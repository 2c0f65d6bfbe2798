/*
 * Backs the dialog that sets one basestation's radio sequence. The constructor links the view and
 * view model both ways. The command passes the current BasestationUID and RadioSequence to the
 * parent handset manager view model, which makes the actual request. No value is checked here, so
 * any range rule must be enforced elsewhere.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Talrelia.MVVM;
using Talrelia.SystemManager.HandsetManager.View;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public class SetRadioSequenceViewModel : ViewModelBase, ISetRadioSequenceViewModel, IDisposable
    {
        #region member variables

        private uint _basestationUID;
        private DelegateCommand<object> setRadioSequenceCommand;
        private ObservableCollection<HandsetViewModel> _handsets;
      
        private IHandsetManagerViewModel _parentVM;

        /// <summary>
        /// Starts at 1, and BasestationUID starts at 0, until a caller or the user sets them.
        /// </summary>
        private int _radioSequence = 1;

        #endregion


        #region constructors

        public SetRadioSequenceViewModel(ISetRadioSequenceView view, IHandsetManagerViewModel parentVM)
        {
            View = view;
            View.ViewModel = this;
            _parentVM = parentVM;
        }

        #endregion

        #region public properties

        /// <summary>
        /// A plain property with no change notification, so replacing the collection after binding
        /// goes unseen, although adds and removes on the collection still notify.
        /// </summary>
        public ObservableCollection<HandsetViewModel> Handsets
        {
            get { return _handsets; }
            set { _handsets = value; }
        }

        public uint BasestationUID
        {
            get
            {
                return _basestationUID;
            }
            set
            {
                _basestationUID = value;
                OnPropertyChanged("BasestationUID");
            }
        }

        public int RadioSequence
        {
            get
            {
                return _radioSequence;
            }
            set
            {
                _radioSequence = value;
                OnPropertyChanged("RadioSequence");
            }
        }
        #endregion

        #region Set Radio Sequence

        public ICommand SetRadioSequenceCommand
        {
            get
            {
                if (setRadioSequenceCommand == null)
                {
                    // Created on first access and reused after that. It has no can-execute check,
                    // so it is always enabled.
                    setRadioSequenceCommand =
                        new DelegateCommand<object>(SetRadioSequence);
                }
                return setRadioSequenceCommand;
            }
        }

        private void SetRadioSequence(object param)
        {
            _parentVM.RequestChangeRadioSequence(this.BasestationUID, this.RadioSequence);
        }

        #endregion


        #region Public Interfce

        public ISetRadioSequenceView View { get;  set; }


        public void Dispose()
        {
        }

        #endregion
    }
}
