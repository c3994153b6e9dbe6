/*
 * Gives a Speedport programmer and its I2C protocol through one object.
 */
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;

namespace PRINOZO.Common.NetProxyInterface.Speedport.Client
{
    public interface ISpeedportProxy
    {
        ISpeedPortProgrammer Programmer { get; }
        II2CProtocol I2CProtocol { get; }
    }
}
