/*
 * Declares a check of one string argument, given together with the argument's name.
 */
namespace PRINOZO.Common.ComponentFramework.Utils
{
    public interface IArgumentValidationService
    {
        void ValidateStringArgument(string stringToValidate, string argumentName);
    }
}
