/*
 * Starts ADC calibration with no arguments. The factory builds a command whose result type is
 * INullResponse, and the processor's task is returned as a plain Task.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV1 instead.", false)]
    public class AudioStartAdcCalibrationCommand : IAudioStartAdcCalibrationCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioStartAdcCalibrationCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task StartAdcCalibrationAsync()
        {
            // The returned task is a Task of INullResponse, exposed as its base Task, so callers
            // can only await completion. An exception from CreateCommand is thrown synchronously,
            // because the method is not async.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
