/*
 * Declares obsolete factory contracts for two versions of the start-Adc-calibration command: V1
 * takes no arguments and V2 takes four counts.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV1 instead.")]
    public interface IAudioStartAdcCalibrationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV2 instead.")]
    public interface IAudioStartAdcCalibrationCommandFactoryV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// All four counts are int and positional, so a call with the counts in the wrong order
        /// still compiles.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand( int calibrationCount1
                                                    , int calibrationCount2
                                                    , int calibrationCount3
                                                    , int calibrationCount4 );
    }

}
