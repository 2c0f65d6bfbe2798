/*
 * Builds the user-facing text for a failed UpdatePeople or ReplacePeople call, with one trimmed
 * line per returned error, using a resource format chosen by the error's result code.
 */
using System;
using System.Text;
using Talrelia.Modules.PersonRegistrationModule.Properties;

namespace Talrelia.Modules.PersonRegistrationModule
{
    // Turns the errors of an UpdatePeople/ReplacePeople call into the text shown to the user.
    public static class ErrorMessageGenerator
    {
        public static string GetErrorString(UpdatePersonReturn ret, int numberAttempted)
        {
            // With no result or no error list, no person detail is available, so only the
            // attempted count is reported.
            if (ret == null || ret.Errors == null)
            {
                return String.Format(Resources.ErrorNoneUpdated, numberAttempted);
            }

            StringBuilder message = new StringBuilder();
            foreach (UpdatePersonError error in ret.Errors)
            {
                // Every result code other than the two identity cases falls back to the field
                // validation text.
                string format = Resources.ErrorFieldValidation;
                switch (error.Result)
                {
                    case UpdatePersonError.ResultCode.IdentityInvalid:
                        format = Resources.ErrorIdentityInvalid;
                        break;
                    case UpdatePersonError.ResultCode.IdentityAlreadyIssued:
                        format = Resources.ErrorIdentityAlreadyIssued;
                        break;
                }

                string name = error.PersonInError != null ? error.PersonInError.DisplayName : Resources.UnknownPerson;
                // The result parameters are joined with commas, so two parameters "A" and "B"
                // become "A, B". With no parameters this is empty.
                string details = error.ResultParams != null ? String.Join(", ", error.ResultParams) : String.Empty;
                message.AppendLine(String.Format(format, name, details).Trim());
            }
            // Trimming drops the final newline. An empty error list yields an empty string.
            return message.ToString().Trim();
        }
    }
}
