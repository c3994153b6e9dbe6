/*
 * Mutable data passed by ref through model stages, so earlier stages can hand puretone status,
 * total level and stage input spectra to later stages.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    public class IntermediateModelData
    {
        public bool IsPuretoneInput { get; set; }
        public double TotalInputLevel { get; set; }
        public Spectrum MecoGainStageInput { get; set; }
        public Spectrum FirmwareInputPowerStageInput { get; set; }
    }
}
