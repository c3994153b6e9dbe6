/*
 * Region kinds, with None as the zero default.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum RegionType
    {
        None,
        Band,
        Soft,
        Loud,
        MaxOutput,
        VerifySoft,
        VerifyLoud,
    }
}
