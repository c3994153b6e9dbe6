/*
 * Starts ADC calibration with four caller-supplied counts. The factory turns them into a command,
 * and the processor's task is returned directly as a plain Task, so no response value reaches
 * callers.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV2 instead.", false)]
    public class AudioStartAdcCalibrationCommandV2 : IAudioStartAdcCalibrationCommandV2
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioStartAdcCalibrationCommandFactoryV2 _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task StartAdcCalibrationAsync(int calibrationCount1, int calibrationCount2, int calibrationCount3, int calibrationCount4)
        {
            // The counts go to the factory in this order, with no checks here, so zero or negative
            // values are passed on as given. The method is not async, so a CreateCommand failure
            // is thrown at the call rather than through the task.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(calibrationCount1, calibrationCount2, calibrationCount3, calibrationCount4);
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
