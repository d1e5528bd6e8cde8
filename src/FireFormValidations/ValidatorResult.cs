/*
 * Outcome of one rule check: whether it passed, its message and the name of the field it concerns.
 */
namespace FireFormValidations
{
    public class ValidatorResult
    {
        public ValidatorResult(bool isValid, string message, string field)
        {
            IsValid = isValid;
            Message = message;
            Field = field;
        }

        public bool IsValid { get; }
        public string Message { get; }
        public string Field { get; }
    }
}
