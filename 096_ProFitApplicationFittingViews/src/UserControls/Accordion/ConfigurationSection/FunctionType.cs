/*
 * Kinds of function a user control can perform: raise and lower pairs, down-up, up-down, sprinkler
 * variants, or NA.
 */
namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    public enum FunctionType
    {
        LeftRaiseRightLower,
        RightRaiseLeftLower,
        DownUp,
        UpDown,
        SprinklerIncrease,
        SprinklerDecrease,
        SprinklerDecreaseBalance,
        NA
    }
}
