/*
 * Declares turning a legacy instrument serialization into a virtual hearing aid, and reading its
 * marketed configuration key from the same serialization without building an aid.
 */
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
    /// <summary>
    /// Converts a legacy instrument serialization into a virtual hearing aid.
    /// </summary>
    public interface ILegacyInstrumentConverter
    {
        /// <summary>
        /// The fallback parameter value provider is optional and defaults to null.
        /// </summary>
        IVirtualHearingAid CreateVirtualHearingAid(string serializedInstrument,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData, ITargetPreferences targetPreferences,
            IInitialParameterValueProvider fallbackParameterValueProvider = null);

        /// <summary>
        /// Takes the repository container to resolve the key.
        /// </summary>
        IMarketedHearingAidConfigurationKey DeserializeMarketedHearingAidConfigurationKey(
            RepositoryContainer repositoryContainer, string serializedInstrument);
    }
}
