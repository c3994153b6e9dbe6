namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    /// <summary> FullOnGainSpectrum is a struct used for the key of a dictionary. Defines a full on gain spectrum key.
    /// </summary>
    internal struct FullOnGainSpectrumKey
    {
        /// <summary>
        ///     An index specifying the hardware specific preset.
        /// </summary>
        public int PresetIndex;

        /// <summary>
        ///     The coupler mode used for this transformation.
        /// </summary>
        public CouplerMode CouplerMode;

        /// <summary>
        ///     Key constructor that just sets the members.
        /// </summary>
        /// <param name="presetIndex">Index of the toggle tree preset.</param>
        /// <param name="couplerMode">   The coupler mode.</param>
        public FullOnGainSpectrumKey(int presetIndex, CouplerMode couplerMode)
        {
            // As a dictionary key, this struct relies on default field-wise equality, so both the
            // preset and the coupler mode must match.
            PresetIndex = presetIndex;
            CouplerMode = couplerMode;
        }
    }   // internal struct FullOnGainSpectrumKey
}
