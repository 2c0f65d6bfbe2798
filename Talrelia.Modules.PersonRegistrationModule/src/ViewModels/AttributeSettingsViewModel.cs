/*
 * Holds the rows that show each registration attribute's name and its required and
 * self-registration flags. RefreshRegistrationAttributes rebuilds the rows from a list of actions.
 * GetUpdatedAttributeSettings later returns those same row objects, with whatever edits were made
 * through them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Talrelia.Data;
using Talrelia.MVVM;
using System.Collections.Generic;
namespace Talrelia.Modules.PersonRegistrationModule.ViewModels
{
    public class AttributeSettingsViewModel : ViewModelBase, IAttributeSettingsViewModel
    {
        #region Constructor
        public AttributeSettingsViewModel()
        {
            _attributeViewRows = new ObservableCollection<IAttributeSettingsRowViewModel>();
        }
        List<RegistrationAction> _attributes;
        #endregion

        #region Properties
        ObservableCollection<IAttributeSettingsRowViewModel> _attributeViewRows;
        public ObservableCollection<IAttributeSettingsRowViewModel> AttributeViewRows
        {
            get { return _attributeViewRows; }
            set { _attributeViewRows = value; OnPropertyChanged("AttributeViewRows"); }
        } 

        #endregion

        #region Public Methods
        public void RefreshRegistrationAttributes(List<RegistrationAction> attributes)
        {
            _attributes = attributes;

            // Builds the rows in a separate collection and assigns it once. Bindings then get a
            // single AttributeViewRows change rather than one collection notice per row.
            ObservableCollection<IAttributeSettingsRowViewModel> temp = new ObservableCollection<IAttributeSettingsRowViewModel>();
            foreach (RegistrationAction a in attributes)
            {
                temp.Add(new AttributeSettingsRowViewModel(a.Name, a.IsRequired, a.CanSelfRegister));
            }
            AttributeViewRows = temp;
        }

        /// <summary>
        /// ToList copies only the list, not the rows, so the caller receives the live row objects.
        /// </summary>
        public List<IAttributeSettingsRowViewModel> GetUpdatedAttributeSettings()
        {
            return AttributeViewRows.ToList();
        }
        #endregion
    }
}
