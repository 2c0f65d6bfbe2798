/*
 * Fills attribute settings from registration actions and returns the edited rows, each with its
 * name and flags.
 */
using System.Collections.Generic;
using Talrelia.Data;

namespace Talrelia.Modules.PersonRegistrationModule.ViewModels
{
    public interface IAttributeSettingsViewModel
    {
        void RefreshRegistrationAttributes(List<RegistrationAction> attributes);
        List<IAttributeSettingsRowViewModel> GetUpdatedAttributeSettings();
    }
}
