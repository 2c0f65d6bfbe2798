/*
 * Holds one attribute row: its name and whether the attribute is mandatory and self-registrable.
 * All three values come from the constructor.
 */
using Talrelia.MVVM;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class AttributeSettingsRowViewModel : ViewModelBase, IAttributeSettingsRowViewModel
    {
        public AttributeSettingsRowViewModel(string name, bool mandatory, bool canSelfRegister)
        {
            Name = name;
            Mandatory = mandatory;
            CanSelfRegister = canSelfRegister;
        }

        /// <summary>
        /// These are plain auto-properties, so changing them raises no change notification.
        /// </summary>
        public string Name { get; set; }
        public bool Mandatory { get; set; }
        public bool CanSelfRegister { get; set; }
    }
}
