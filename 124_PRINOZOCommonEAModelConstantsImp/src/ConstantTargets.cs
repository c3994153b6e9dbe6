using System;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// What a constant is asked for or registered for. A registered constant answers every query
    /// whose target shares a flag with its own; one registered for <see cref="All"/> answers every
    /// query. Broadband and Puretone split the constants that differ between the two kinds of input;
    /// General asks for either.
    /// </summary>
    [Flags]
    public enum ConstantTargets
    {
        None = 0,
        Puretone = 1 << 0,
        Broadband = 1 << 1,
        General = Puretone | Broadband,
        OutputProcessing = 1 << 2,
        TotalLevel = 1 << 3,
        ReceiverSensitivity = 1 << 4,
        DigitalOutput = 1 << 5,
        HiddenConstants = 1 << 6,
        FactoryCal = 1 << 7,
        RecipientCommon = 1 << 8,
        CommonAcousticShim = 1 << 9,
        VolumeControlGain = 1 << 10,
        TI = 1 << 11,
        Hybrid_dB = 1 << 12,
        Spl_dB = 1 << 13,
        Meco = 1 << 14,
        Factory = 1 << 15,
        All = ~None,
    }
}
