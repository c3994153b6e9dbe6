/*
 * Three choices: adult, child, or derive which one from the birth date.
 */
namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper
{
    public enum AdultChild
    {
        Adult,
        Child,
        CalculateFromBirthDate
    }
}
