/*
 * Power-cycles whatever is attached to the programmer by dropping the supply voltage, waiting, and
 * restoring the normal level. All calls go through the I2C protocol object using the login token
 * captured at construction, so that token must come from a session that is already logged in.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.SpeedPort.Commands
{
    public class SpeedportPowerCycleAttachedDevicesCommand : IPowerCycleAttachedDevicesCommand
    {
        private const ushort OffMilliVoltage = 100; // too low to power hearing aids.
        private static readonly TimeSpan OffDuration = TimeSpan.FromMilliseconds(100);

        private const ushort NormalMilliVoltage = 1350; // 1.35 Volts.

        private readonly II2CProtocol _sdkProtocol;
        private readonly uint _loginToken;

        /// <summary>
        /// Injected so the off period can be supplied from outside; the two-argument constructor
        /// passes DelayService.Common.
        /// </summary>
        private readonly IDelayService _delayService;

        public SpeedportPowerCycleAttachedDevicesCommand(II2CProtocol protocol, uint loginToken)
            : this(protocol, loginToken, DelayService.Common)
        {
        }

        /// <summary>
        /// Protocol and delay service are required. The login token is stored exactly as given,
        /// with no check.
        /// </summary>
        public SpeedportPowerCycleAttachedDevicesCommand(II2CProtocol protocol, uint loginToken, IDelayService delayService)
        {
            if (protocol == null)
            {
                throw new ArgumentNullException(nameof(protocol));
            }

            if (delayService == null)
            {
                throw new ArgumentNullException(nameof(delayService));
            }

            _sdkProtocol = protocol;
            _loginToken = loginToken;
            _delayService = delayService;
        }

        /// <summary>
        /// The steps run strictly in order: 100 mV, a 100 ms wait, then 1350 mV. Any exception is
        /// wrapped in ProgrammerException with the cause as its inner exception. If the wait or the
        /// restore call throws, the supply stays at the off level.
        /// </summary>
        public void PowerCycleAttachedDevices()
        {
            try
            {
                _sdkProtocol.SetVoltage(_loginToken, OffMilliVoltage);
                _delayService.Delay(OffDuration);
                _sdkProtocol.SetVoltage(_loginToken, NormalMilliVoltage);
            }
            catch (Exception e)
            {
                throw new ProgrammerException("SpeedPortPowerCycleAttachedDevicesCommand - Error during power cycle", e);
            }
        }

        public Task PowerCycleAttachedDevicesAsync()
        {
            throw new NotImplementedException();
        }
    }
}
