using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments
{
    /// <summary>
    /// Provides an interface to a service which will
    /// read parameters required to calculate environment offset changes
    /// given a set of arbitrarily selected parameters
    /// on any given device
    /// </summary>
    public interface IStatelessEnvironmentsService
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
        /// <returns>A collection of identifiers that need to be read</returns>
        IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, EnvironmentName environmentName, int sourcePresetIndex);

        /// <summary>
        /// Applies the specified environment to supplied parameters,
        /// performing position adjustments to the given environment
        /// via the usage of the per-adjustment environment name property
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The hearing aid configuration key to use when construction our instance requisite identifiers</param>
        /// <param name="dataAccess">The data access repository</param>
        /// <param name="startingParameterValues">The parameters</param>
        /// <param name="environmentName">The environment to apply</param>
        /// <param name="destinationPresetIndex">The presetIndex to use for destination processing</param>
        /// <param name="hearingAidConfigurationFactoryOverride">Optional dependency override to use when resolving a device compliment for parameter generation</param>
        /// <returns>A corrected values instance</returns>
        /// <remarks>This method should only be called after using GetParametersToRead</remarks>
        DigitalInstrumentValues ApplyEnvironmentToParameters(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            RepositoryContainer dataAccess,
            DigitalInstrumentValues startingParameterValues,
            EnvironmentName environmentName,
            int destinationPresetIndex,
            IHearingAidConfigurationFactory hearingAidConfigurationFactoryOverride = null);
    }
}
