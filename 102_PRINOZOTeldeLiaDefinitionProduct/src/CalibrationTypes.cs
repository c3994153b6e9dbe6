/*
 * Flags enum with one bit per calibration kind, so one value can record several calibrations at
 * once; None (0) means no calibration.
 */
using System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    [Flags]
    public enum CalibrationTypes
    {
        None = 0,
        InputStage = 0b00000001,
        OutputStage = 0b00000010,
        DirectionalCompensation = 0b00000100,
        ArtifactCancelationCalibration = 0b00001000,
        ManualCalibration = 0b00010000,
        DualOmniMismatch = 0b00100000,
        RealEarMeasurmentCalibrated = 0b01000000
    }
}
