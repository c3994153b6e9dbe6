using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;


namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// Holds all the inputs a feature factory needs to build features for one hearing-aid
    /// configuration. The constructor only stores the references it is given.
    /// </summary>
    public class FeatureFactoryContext
    {
        public FeatureFactoryContext(
            IReadOnlyDictionary<string, FeatureData> featureDataDictionary,
            IModelInputCollection modelInputsFromDhfAndPsm,
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IPresetConfiguration presetConfiguration,
            IChannelConfiguration channelConfiguration,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            RepositoryContainer repositoryContainer,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IFactoryOptions factoryOptions,
            Logger logger
        )
        {
            // Only factoryOptions is checked for null, so every other argument may be null, and
            // consumers must be prepared for that.
            FeatureDataDictionary = featureDataDictionary;
            ModelInputCollection = modelInputsFromDhfAndPsm;
            HearingAidConfiguration = hearingAidConfiguration;
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            LogicalParameterInterfaceVersion = logicalParameterInterfaceVersion;
            PresetConfiguration = presetConfiguration;
            ChannelConfiguration = channelConfiguration;
            ParameterValueProviderFactory = parameterValueProviderFactory;
            AdjustmentFactory = adjustmentFactory;
            PositionMapFactory = positionMapFactory;
            RepositoryContainer = repositoryContainer;
            ParameterPropertyAndQuantizationAccess = parameterPropertyAndQuantizationAccess;
            // Passing null options fails here, at construction, rather than later when features
            // are being initialized.
            FactoryOptions = factoryOptions.ThrowIfNull(nameof(factoryOptions));
            Logger = logger;
        }
        
        /// <summary>
        /// Gets the dictionary containing the static configuration data of all features, indexed by feature ID
        /// </summary>
        public IReadOnlyDictionary<string, FeatureData> FeatureDataDictionary { get; }

        /// <summary>
        /// Gets the model input collection from which physical models can retrieve their input values
        /// </summary>
        public IModelInputCollection ModelInputCollection { get; }

        /// <summary>
        /// Gets the hearing aid configuration (model) for which the feature is being constructed
        /// </summary>
        public IHearingAidConfiguration HearingAidConfiguration { get; }
        
        /// <summary>
        /// Gets the firmware configuration version. This primarily refers to the configuration of the HA hardware.
        /// </summary>
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        
        /// <summary>
        /// Gets the logical parameter interface (LPI) version, i.e. firmware version If the feature which is being created
        /// must be backwards compatible with an older version of the HA firmware.
        /// </summary>
        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
        
        /// <summary>
        /// Gets the virtual preset configuration from which input parameters (like HAOV parameters or VC object states)
        /// will be retrieved
        /// </summary>
        public IPresetConfiguration PresetConfiguration { get; }

        /// <summary>
        /// Gets the channel configuration determining the mapping from channel indexes to parameter subsets
        /// and formulas
        /// </summary>
        public IChannelConfiguration ChannelConfiguration { get; }

        /// <summary>
        /// Gets the parameter value provider factory to be used when creating features and their parameter value providers
        /// </summary>
        public IParameterValueProviderFactory ParameterValueProviderFactory { get; }

        /// <summary>
        /// Gets the factory to be used when creating features and their adjustments
        /// </summary>
        public IAdjustmentFactory AdjustmentFactory { get; }

        /// <summary>
        /// Gets the factory to be user when creating features and their position maps
        /// </summary>
        public IPositionMapFactory PositionMapFactory { get; }

        /// <summary>
        /// Gets a number of repositories from which the features or their virtual properties
        /// can access additional static data not available from the parameter value providers
        /// </summary>
        public RepositoryContainer RepositoryContainer { get; }

        /// <summary>
        /// Gets an object for translations between parameter values and product specific digital values
        /// </summary>
        public IParameterPropertyAndQuantizationAccess ParameterPropertyAndQuantizationAccess { get; }

        /// <summary>
        /// Gets an object containing options for the initialization of the features in the feature collection
        /// </summary>
        public IFactoryOptions FactoryOptions { get; }

        /// <summary>
        /// Gets the logger for recordings of the construction process (for debugging purposes)
        /// </summary>
        public Logger Logger { get; }
    }
}
