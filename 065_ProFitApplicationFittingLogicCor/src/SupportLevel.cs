/*
 * Three support levels ordered from none, through read-only, to full.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum SupportLevel
    {
        NotSupported,
        ReadOnly,
        Supported
    }
}
