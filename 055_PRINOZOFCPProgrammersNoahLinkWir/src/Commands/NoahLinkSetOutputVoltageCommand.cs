/*
 * Applies one supply voltage to the right channel and then to the left one, through their
 * controllers.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.NoahLinkWired.Commands
{
    /// <summary>
    /// Sets the supply voltage both NOAHlink channels give their devices.
    /// </summary>
    public class NoahLinkSetOutputVoltageCommand
    {
        private readonly INoahLinkI2C2Controller _rightChannelController;
        private readonly INoahLinkI2C2Controller _leftChannelController;

        public NoahLinkSetOutputVoltageCommand(INoahLinkI2C2Controller rightChannelController, INoahLinkI2C2Controller leftChannelController)
        {
            _rightChannelController = rightChannelController.ThrowIfNull(nameof(rightChannelController));
            _leftChannelController = leftChannelController.ThrowIfNull(nameof(leftChannelController));
        }

        /// <summary>
        /// Both channels get the same millivolt value, e.g. 1300 gives each 1300 mV. An exception
        /// from the right channel leaves the left one unchanged.
        /// </summary>
        public void SetOutputVoltage(int milliVolts)
        {
            _rightChannelController.SetOutputVoltage(milliVolts);
            _leftChannelController.SetOutputVoltage(milliVolts);
        }
    }
}
