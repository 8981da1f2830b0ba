using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace BrinoRix.ValidationClasses
{
    public class LoopBoxValidation : ValidationRule
    {
        #region Fields

        private string _errorMessage;

        #endregion // Fields

        #region Properties

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        #endregion // Properties

        #region Validation Rule Overrides

        /// <summary>
        /// Accepts a loop count of 2 or more. A null value is treated as 2 and passes; text that is
        /// not a whole number fails with ErrorMessage.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            int resultNum = 2;
            if(value != null && !int.TryParse(value.ToString(), out resultNum))
            {
                return new ValidationResult(false, ErrorMessage);
            }

            // Example: "1" or "0" fails with ErrorMessage. "2" passes.
            if (resultNum < 2)
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
        #endregion // Validation Rule Overrides
    }
}
