/*
 * One finding of HandValidator: an error makes the hand invalid, a warning is only reported.
 */
namespace Common.HandConverter
{
    public class HandDataValidatorError
    {
        public enum ErrorType
        {
            Error,
            Warning
        }

        public ErrorType error_type;
        public string error_mes = "";
    }
}
