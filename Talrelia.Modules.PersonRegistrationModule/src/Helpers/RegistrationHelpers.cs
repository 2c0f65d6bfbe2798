using System;
using Talrelia.Modules.PersonRegistrationModule.Properties;

namespace Talrelia.Modules.PersonRegistrationModule.Helpers
{
    public class RegistrationHelpers
    {
        // The holder's name as written onto a smart card.
        public string MakeSmartcardName(string firstName, string lastName)
        {
            return String.Format(Resources.FirstNameLastNameFormat, firstName, lastName).Trim();
        }
    }
}
