using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
    /// <summary>
    /// Denotes the side of the binaural fit a object
    /// is operating upon
    /// </summary>
    public enum PresetMovementSideContext
    {
        /// <summary>
        /// This is the first side of a binaural stream;
        /// this side will setup collected data
        /// that the other service will consume
        /// </summary>
        BinauralFirstSide,

        /// <summary>
        /// This is the second side of a binaural stream;
        /// this side will retrieve collected data
        /// that the other service generated
        /// </summary>
        BinauralSecondSide,

        /// <summary>
        /// This is the only side of a synchronous stream;
        /// this service should not attempt to retrieve
        /// or generate information for the other sets of services
        /// </summary>
        Monaural
    }
}

namespace PRINOZO.VirtualFitting.Services.PresetMovement
{
    /// <summary>
    /// Provides an interface for a utility class that converts
    /// actual parameter values for preset movement provided the
    /// inward-facing microphone
    /// </summary>
    public interface ICopyMobilePresetParametersConverter
    {
        /// <summary>
        /// Copies the destination preset parameters and the inward microphone response
        /// for the data in the initial instrument values
        /// </summary>
        /// <param name="initialInstrumentValues">The base data</param>
        /// <param name="sourcePresetIndex">The index of the source preset (used to exclude the base large vent)</param>
        void ConvertSourceInstrumentValues(int sourcePresetIndex, ReadOnlyModeledInstrumentValues initialInstrumentValues);
    }
}
