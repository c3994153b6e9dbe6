/*
 * Domains a parameter belongs to, numbered 0 to 3.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public enum ParameterDomain
    {
        Fitting = 0,
        Manufacturing = 1,
        Preproduction = 2,
        Firmware = 3,
    }
}
