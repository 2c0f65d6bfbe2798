namespace Talrelia.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// Checks a person before it is saved: a first or last name, the column lengths, the required
    /// registration attributes and any attribute answers against their questions.
    /// </summary>
    public class PersonValidator
    {
        /// <summary>
        /// The person under check, fixed by the constructor; ValidateEntity reads it but never
        /// changes it.
        /// </summary>
        private readonly Person _person;

        public PersonValidator(Person person)
        {
            _person = person;
        }

        /// <summary>
        /// Gathers every problem rather than stopping at the first, so an empty result means the
        /// person passed. With null registrationActions only the name and length checks run.
        /// </summary>
        public IEnumerable<ColumnValidationMessage> ValidateEntity(List<RegistrationAction> registrationActions)
        {
            var messages = new List<ColumnValidationMessage>();

            // Null and empty count alike here. When both names are missing, one message is added
            // for each column under the same resource name.
            if (string.IsNullOrEmpty(_person.FirstName) && string.IsNullOrEmpty(_person.LastName))
            {
                messages.Add(Message(Person.FirstNameColumnName, "FirstNameOrLastNameRequired"));
                messages.Add(Message(Person.LastNameColumnName, "FirstNameOrLastNameRequired"));
            }

            // Length checks run whether or not the name check failed, so one column can carry both
            // kinds of message.
            CheckLength(messages, Person.TitleColumnName, _person.Title, Person.TitleMaxLength);
            CheckLength(messages, Person.FirstNameColumnName, _person.FirstName, Person.FirstNameMaxLength);
            CheckLength(messages, Person.LastNameColumnName, _person.LastName, Person.LastNameMaxLength);
            CheckLength(messages, Person.SuffixColumnName, _person.Suffix, Person.SuffixMaxLength);
            CheckLength(messages, Person.ShortNameColumnName, _person.ShortName, Person.ShortNameMaxLength);
            CheckLength(messages, Person.FullNameColumnName, _person.FullName, Person.FullNameMaxLength);
            CheckLength(messages, Person.DisplayNameColumnName, _person.DisplayName, Person.DisplayNameMaxLength);

            if (registrationActions != null)
            {
                foreach (var action in registrationActions)
                {
                    // The whole action list goes in with the name, and the lookup happens there.
                    var value = _person.RegistrationResponse(registrationActions, action.Name);
                    // An empty answer fails only for a required action. An optional blank one is
                    // skipped without reaching its question.
                    if (string.IsNullOrEmpty(value))
                    {
                        if (action.IsRequired)
                        {
                            messages.Add(Message(action.Name, "EntityRequired", action.Name));
                        }
                    }
                    else if (action.Question != null)
                    {
                        action.Question.ActivateValidation();
                        if (!action.Question.Validate(value))
                        {
                            // Each entry in the question's ErrorList becomes its own message under
                            // the action name, passed through as it is.
                            foreach (var error in action.Question.ErrorList.Values)
                            {
                                messages.Add(new ColumnValidationMessage { ColumnName = action.Name, Message = error });
                            }
                        }
                    }
                }
            }
            return messages;
        }

        private static void CheckLength(List<ColumnValidationMessage> messages, string columnName, string value, int maxLength)
        {
            // Null values are skipped and the bound is inclusive. With maxLength 50, a
            // 50-character value passes and a 51-character one fails.
            if (value != null && value.Length > maxLength)
            {
                messages.Add(Message(columnName, "EntityTooLong", columnName, maxLength));
            }
        }

        /// <summary>
        /// The parameters array is copied into a new list, so no parameters gives an empty list.
        /// </summary>
        internal static ColumnValidationMessage Message(string columnName, string resourceName, params object[] parameters)
        {
            return new ColumnValidationMessage
            {
                ColumnName = columnName,
                Message = new EntityError { ResourceName = resourceName, Parameters = new List<object>(parameters) }
            };
        }
    }
}
