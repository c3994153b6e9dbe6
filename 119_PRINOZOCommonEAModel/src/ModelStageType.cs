namespace PRINOZO.Common.EAModel
{
    /// <summary>
    /// Identifies a stage of the full model. The members are declared in the order in which the
    /// stages follow each other from the microphone to the ear; a collection keeps at most one stage
    /// of each type. Several callers name the same stage differently, so the later names share the
    /// value of the stage they stand for.
    /// </summary>
    public enum ModelStageType
    {
        /// <summary>Acoustic input at the microphone to microphone output.</summary>
        MicInput,
        AcousticInput = MicInput,
        Wola = MicInput,
        Level = MicInput,
        Core = MicInput,

        /// <summary>Circuit input response and input gain, the first firmware stage.</summary>
        InputCircuit,
        AgcAndInputGain = InputCircuit,
        BroadbandBandSum = InputCircuit,
        DigitalInstrumentIn = InputCircuit,
        FirmwareInputLevelsDetectorGainAdjustment = InputCircuit,

        /// <summary>Total (wideband) input level.</summary>
        FirmwareTotalInput,

        /// <summary>Level to power conversion at firmware input.</summary>
        FirmwareInput,

        /// <summary>Channel level detector.</summary>
        PdspMix,
        FirmwareInputLevelsDetector = PdspMix,
        WDRCTrace = PdspMix,
        Anl20Level = PdspMix,

        /// <summary>Level dependent channel gain.</summary>
        MECGainStage,
        MecGain = MECGainStage,
        MecoModel = MECGainStage,
        ReceiverModel = MECGainStage,

        /// <summary>Output compression limit of the channel gains.</summary>
        OCLChannelGain,

        /// <summary>Channel gains applied to the firmware input spectrum.</summary>
        FirmwareOutput,
        DigitalInstrumentOut = FirmwareOutput,

        /// <summary>Model correction; its output is the receiver input.</summary>
        ModelCorrectionStage,
        DigStageOut = ModelCorrectionStage,
        EarStage = ModelCorrectionStage,
        Output = ModelCorrectionStage,

        /// <summary>Receiver input to coupler output.</summary>
        ReceiverInput,
        OCLSpectrumSelect = ReceiverInput,

        /// <summary>Coupler output to the output at the ear, through the acoustic plumbing.</summary>
        AcousticOutput,
    }
}
