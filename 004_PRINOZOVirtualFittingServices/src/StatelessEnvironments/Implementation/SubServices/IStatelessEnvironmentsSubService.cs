using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    /// <summary>
    /// Represents the input level categories of environment offsets
    /// </summary>
    public enum OffsetLevelCategory
    {
        /// <summary>
        /// All gains
        /// </summary>
        AllGains = 0,

        /// <summary>
        /// Soft input level
        /// </summary>
        Soft = 1,

        /// <summary>
        /// Moderate input level
        /// </summary>
        Moderate = 2,

        /// <summary>
        /// Loud input level
        /// </summary>
        Loud = 3
    }

    /// <summary>
    /// Provides an interface to an object which will
    /// read parameters required to calculate environment offset changes
    /// given a set of arbitrarily selected parameters
    /// on any given device. Using this object requires
    /// pre-loading features via Features Implementation Factory
    /// and passing initialized features into LoadMinimumRequiredParameterValues
    /// </summary>
    public interface IStatelessEnvironmentsSubService
    {
        /// <summary>
        /// Gets a collection of parameters which has been identified
        /// as the minimum subset of parameters that are required to
        /// to be read from the device in order to support applying
        /// this environment
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearing aid configuration key to use when construction our instance requisite identifiers</param>
        /// <param name="dataAccess">The data access repository</param>
        /// <param name="environmentName">The environment name</param>
        /// <param name="sourcePresetIndex">The preset index whose position applies</param>
        /// <param name="sourcePresetContext">The source preset context string</param>
        /// <param name="contextsToRemove">A list to populate with any context names which should be removed from reading operations</param>
        /// <returns>A collection of identifiers that need to be read</returns>
        IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            RepositoryContainer dataAccess,
            EnvironmentName environmentName,
            int sourcePresetIndex,
            string sourcePresetContext,
            IList<string> contextsToRemove);

        /// <summary>
        /// Applies the specified environment to supplied parameters,
        /// performing position adjustments to the given environment
        /// via the usage of the per-adjustment environment name property
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearing aid configuration key to use when construction our instance requisite identifiers</param>
        /// <param name="dataAccess">The data access repository</param>
        /// <param name="destinationParameterValues">The parameter values used as input for destination preset</param>
        /// <param name="environmentName">The environment to apply</param>
        /// <param name="destinationPresetIndex">The presetIndex to use for destination processing</param>
        /// <param name="destinationPresetContext">The destination preset index context string</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration for use in context-aware processes</param>
        /// <remarks>This method should only be called after using GetParametersToRead</remarks>
        void ApplyEnvironmentToParameters(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            RepositoryContainer dataAccess,
            DigitalInstrumentValues destinationParameterValues,
            EnvironmentName environmentName,
            int destinationPresetIndex,
            string destinationPresetContext,
            IHearingAidConfiguration hearingAidConfiguration);

        /// <summary>
        /// Fetches the position maps from an existing preset configuration instance
        /// (which contains user and professional environments) to bring in all values for
        /// a given levels of environment for a target preset instance, using Meco adjustments
        /// and position data objects rather than specific adjustments (this allows the object to work both
        /// cross-device and intra-device).
        /// </summary>
        /// <param name="featureData">
        /// The feature data dictionary to use in the position copy operation.
        /// This contains supported feature information for the destination device.
        /// </param>
        /// <param name="presetConfiguration">
        /// The full instrument preset configuration for use with established features; 
        /// this contains data from the source instrument.
        /// </param>
        /// <param name="sourcePresetIndex">The preset index to read data from.</param>
        /// <param name="environmentName">The environment configuration to read for.</param>
        void FetchPositionMaps(
            IReadOnlyDictionary<string, FeatureData> featureData,
            IPresetConfiguration presetConfiguration,
            int sourcePresetIndex,
            EnvironmentName environmentName);
    }
}
