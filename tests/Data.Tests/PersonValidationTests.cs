/*
 * Checks Person.Validate against a list of registration actions. An invalid person reports one
 * message per column or action through the indexer and a combined text through Error; once every
 * problem is corrected, Validate returns true and ErrorList is empty.
 */
using System.Collections.Generic;
using Talrelia.Data;
using Xunit;

namespace Data.Tests
{
    public class PersonValidationTests
    {
        [Fact]
        public void ValidationReportsTheErrorsTheEditorBindsTo()
        {
            // One character over TitleMaxLength, which produces the length message at the title
            // column.
            var person = new Person { Title = new string('x', Person.TitleMaxLength + 1) };
            var actions = new List<RegistrationAction>
            {
                new RegistrationAction { ActionId = 7, Name = "Company", IsRequired = true },
                new RegistrationAction { ActionId = 8, Name = "Age", Question = new ValueQuestion { Name = "Age", MinValue = 0, MaxValue = 120 } }
            };
            // Answers action 8, Age, with 130, above its MaxValue of 120.
            person.Responses.Add(new RegistrationResponse { ActionId = 8, Value = "130" });
            // Validation is activated before the first Validate call.
            person.ActivateValidation();

            Assert.False(person.Validate(actions));

            Assert.Equal("First name and last name cannot both be blank.", person[Person.FirstNameColumnName]);
            Assert.Equal("Title cannot be longer than 25 characters.", person[Person.TitleColumnName]);
            // Errors for registration actions are looked up by the action's Name, not by a column
            // name.
            Assert.Equal("Company cannot be blank.", person["Company"]);
            Assert.Equal("Age must be between 0 and 120.", person["Age"]);
            Assert.Contains("Title cannot be longer", person.Error);

            person.FirstName = "Ann";
            person.Title = "Dr";
            person.Responses.Add(new RegistrationResponse { ActionId = 7, Value = "Acme" });
            // Changes the existing Age response in place from 130 to 42, inside the 0 to 120
            // range.
            person.Responses[0].Value = "42";

            Assert.True(person.Validate(actions));
            Assert.Empty(person.ErrorList);
        }
    }
}
