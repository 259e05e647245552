using brataza.Helper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace brataza.Validation
{
    public class EmptyInputRule : ValidationRule
    {
        public string CheckType { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strMessage = null;

            if (value == null)
            {
                return new ValidationResult(false, strMessage);
            }

            if (string.IsNullOrEmpty(value.ToString().Trim()))
            {
                return new ValidationResult(false, strMessage);
            }

            return ValidationResult.ValidResult;
        }
    }
}
