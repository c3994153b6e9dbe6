/*
 * One blocking call that resets the wireless connection as high speed.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    public interface IResetWirelessConnectionAsHighSpeedCommand
    {
        void ResetConnectionAsHighSpeed();
    }
}
