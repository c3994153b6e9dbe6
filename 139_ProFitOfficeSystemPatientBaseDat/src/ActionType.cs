/*
 * Defines six named actions, each pinned to an explicit integer code.
 */
namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    public enum ActionType
    {
        SelectionLeft = 129,
        SelectionRight = 130,
        FittingLeft = 131,
        FittingRight = 132,
        Audiogram = 1,
        Order = 258
    }
}
