using System.Collections.Generic;

namespace Sydenor.UI.Login
{
    // Checks the values of named input fields against their conditions and keeps, for each field, the message of
    // the first condition its last value broke (null when it passed), for the view to show beside the field.
    public class InputValidator
    {
        private readonly Dictionary<string, List<Condition>> validations = new Dictionary<string, List<Condition>>();
        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        public void AddValidation(string field, List<Condition> conditions)
        {
            validations[field] = conditions;
        }

        // Validates each given field that has conditions; true when none of them broke a condition.
        public bool ValidateAll(Dictionary<string, string> values)
        {
            bool valid = true;
            foreach (var value in values)
            {
                if (validations.ContainsKey(value.Key) && !Validate(value.Key, value.Value))
                {
                    valid = false;
                }
            }
            return valid;
        }

        private bool Validate(string field, string value)
        {
            errors.Remove(field);
            foreach (Condition condition in validations[field])
            {
                if (condition.IsBrokenBy(value ?? string.Empty))
                {
                    errors[field] = condition.ErrorMessage;
                    return false;
                }
            }
            return true;
        }

        public string GetErrorMessage(string field)
        {
            return errors.TryGetValue(field, out string message) ? message : null;
        }
    }
}
