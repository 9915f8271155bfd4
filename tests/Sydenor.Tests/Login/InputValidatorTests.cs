/*
 * Exercises InputValidator with a login-style setup, where each field name maps to an ordered list
 * of pattern conditions. A condition's message becomes the field's error when its pattern matches
 * the value. ValidateAll sets or clears each field's error, and GetErrorMessage reads it back
 * afterwards.
 */
using System.Collections.Generic;
using Sydenor.UI.Login;
using Xunit;

namespace Sydenor.Tests.Login
{
    public class InputValidatorTests
    {
        private static InputValidator LoginValidator()
        {
            var validator = new InputValidator();
            // Order matters: an empty username matches both patterns, yet only the first message,
            // "Enter your e-mail", is expected.
            validator.AddValidation("username", new List<Condition>
            {
                new ConditionPattern(@"^$", "Enter your e-mail"),
                new ConditionPattern(@"^[^@]*$", "Not an e-mail"),
            });
            validator.AddValidation("password", new List<Condition> { new ConditionPattern(@"^$", "Enter your password") });
            return validator;
        }

        [Fact]
        public void EmptyFieldsGiveTheirMessagesUntilTheyAreFilled()
        {
            var validator = LoginValidator();

            // A null password is expected to be treated like an empty one and gives its message.
            Assert.False(validator.ValidateAll(new Dictionary<string, string> { { "username", "" }, { "password", null } }));
            Assert.Equal("Enter your e-mail", validator.GetErrorMessage("username"));
            Assert.Equal("Enter your password", validator.GetErrorMessage("password"));

            // Valid values clear the errors set by the previous call on the same validator.
            Assert.True(validator.ValidateAll(new Dictionary<string, string> { { "username", "anna@example.com" }, { "password", "x" } }));
            Assert.Null(validator.GetErrorMessage("username"));
            Assert.Null(validator.GetErrorMessage("password"));
        }

        [Fact]
        public void TheFirstBrokenConditionGivesTheMessageAndFieldsWithoutConditionsPass()
        {
            var validator = LoginValidator();

            // "anna" passes the empty check but has no @, so the second condition gives the
            // message. "remember" has no conditions, and password, absent from the dictionary,
            // gets no message either.
            Assert.False(validator.ValidateAll(new Dictionary<string, string> { { "username", "anna" }, { "remember", "" } }));
            Assert.Equal("Not an e-mail", validator.GetErrorMessage("username"));
            Assert.Null(validator.GetErrorMessage("remember"));
            Assert.Null(validator.GetErrorMessage("password"));
        }
    }
}
