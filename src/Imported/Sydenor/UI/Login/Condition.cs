using System.Text.RegularExpressions;

namespace Sydenor.UI.Login
{
    // A rule an input field's value must not break; ErrorMessage tells the user what is wrong when it does.
    public abstract class Condition
    {
        public string ErrorMessage { get; }

        protected Condition(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public abstract bool IsBrokenBy(string value);
    }

    // Broken by a value that matches the pattern (e.g. "^$" for an empty field).
    public class ConditionPattern : Condition
    {
        private readonly Regex pattern;

        public ConditionPattern(string pattern, string errorMessage) : base(errorMessage)
        {
            this.pattern = new Regex(pattern);
        }

        public override bool IsBrokenBy(string value)
        {
            return pattern.IsMatch(value);
        }
    }
}
