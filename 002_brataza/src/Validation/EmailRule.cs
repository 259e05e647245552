using brataza.Helper;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace brataza.Validation
{
    public class EmailRule:ValidationRule
    {
        private bool isEmptyEmailAllow;

        public bool IsEmptyEmailAllow
        {
            get { return isEmptyEmailAllow; }
            set { isEmptyEmailAllow = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string errMsg = (string)Application.Current.FindResource("yourEmailInvalid");

            string strValue = value as string;

            if (!isEmptyEmailAllow)
            {
                if (strValue == null)
                {
                    return new ValidationResult(false, errMsg);
                }

                if (Commons.IsNullOrWhiteSpace(strValue))
                {
                    return new ValidationResult(false, errMsg);
                }
            }
            else
            {
                if (Commons.IsNullOrWhiteSpace(strValue))
                {
                    return ValidationResult.ValidResult;
                }
            }

            bool isEmail = Commons.IsEmail(value.ToString());            
            if (!isEmail)
            {                
                return new ValidationResult(isEmail, errMsg);
            }

            return ValidationResult.ValidResult;
        }
    }
}
