/*
 * Authentication outcome codes; default(AuthenticationReturnCodes) is Success, since an enum
 * defaults to 0.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum AuthenticationReturnCodes : int
    {
        Success = 0x0,
        Failed = 0x1,
    }
}
