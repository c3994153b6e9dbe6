/*
 * Creates the self-check service for a connected device, choosing the implementation by firmware
 * platform. Both IsComponentSupportedFor and CreateComponent derive a memory-fields provider from
 * the context's FirmwareConfigurationVersion on their own; the factory keeps no state between
 * calls beyond its constants. Support requires the service data entry plus either a simulated
 * device or the required live parameter metadata. Piccolo platforms get a Piccolo service built
 * with the V3 result entity, the noise wait limit and a firmware-version flag; every other
 * platform gets the SSI service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SelfCheck.Implementation;


namespace PRINOZO.Fitting.Services.SelfCheck.Factory
{
    /// <summary>
    /// The factory that can create instance of type <see cref="ISelfCheckService"/>
    /// </summary>
    public class SelfCheckServiceFactory : FittingServiceFactory
    {
        private const string SelfCheckServiceKey = "SelfCheckService";
        /// <summary>
        /// Maximum wait while noise is generated, passed only to the Piccolo service; the SSI
        /// service never receives it.
        /// </summary>
        private readonly TimeSpan _maxTimeToWaitWhileNoiseGenerating = TimeSpan.FromSeconds(5);


        /// <inheritdoc />
        public override Type ComponentType { get; } = typeof(ISelfCheckService);


        /// <inheritdoc />
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            var selfCheckMemoryFieldsProviderForDevice = GetSelfCheckMemoryFieldsProviderForDevice(context.FirmwareConfigurationVersion);

            // Evaluated even for simulated devices; a null metadata provider makes this false, so
            // a simulated context passes only through IsSimulated.
            bool areMemoryFieldsAvailable = AreRequiredParametersAvailable(context.LiveParameterMetadataProvider, selfCheckMemoryFieldsProviderForDevice);
            // The key check is mandatory in both cases: without a "SelfCheckService" entry the
            // component is unsupported, even when simulated.
            return context.ServiceDataDictionary.ContainsKey(SelfCheckServiceKey) && (context.IsSimulated || areMemoryFieldsAvailable);
        }

        /// <inheritdoc />
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            var selfCheckMemoryFieldsProviderForDevice = GetSelfCheckMemoryFieldsProviderForDevice(context.FirmwareConfigurationVersion);

            return GetSelfCheckService(selfCheckMemoryFieldsProviderForDevice, context);
        }

        private ISelfCheckService GetSelfCheckService(ISelfCheckMemoryFieldsProvider selfCheckMemoryFieldsProvider, FittingServiceFactoryContext context)
        {
            FirmwareConfigurationVersion firmwareConfigurationVersion = context.FirmwareConfigurationVersion;

            if (firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                // Compares versions with the FirmwareConfigurationVersion operator. For example,
                // 20.1.1.108.0 gives false and 20.1.1.109.0 or anything later gives true; the flag
                // is handed to the Piccolo service.
                bool isControlWhiteNoiseDuringRecorderSupported = firmwareConfigurationVersion >= FirmwareConfigurationVersion.Parse("20.1.1.109.0");

                return new SelfCheckServicePiccolo<SelfCheckDiagnosticResultEntityV3>(context.Logger, selfCheckMemoryFieldsProvider, _maxTimeToWaitWhileNoiseGenerating, isControlWhiteNoiseDuringRecorderSupported);
            }
            return new SelfCheckServiceSsi(context.Logger, selfCheckMemoryFieldsProvider);
        }

        private static ISelfCheckMemoryFieldsProvider GetSelfCheckMemoryFieldsProviderForDevice(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Uses the same platform test as GetSelfCheckService, so the provider type and the
            // service type always match for a given version.
            if (!firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
                return new SelfCheckMemoryFieldsProviderSsi();

            return new SelfCheckMemoryFieldsProviderPiccoloV3();
        }

        private static bool AreRequiredParametersAvailable(Common.Parameters.IParameterMetadataProvider parameterMetadataProvider, 
                                                           ISelfCheckMemoryFieldsProvider selfCheckMemoryFieldsProvider)
        {
            // Without metadata the fields cannot be checked, so a live device is reported as
            // unsupported.
            if (parameterMetadataProvider == null)
                return false;

            // Only these eight fields are checked here; baseline and safe-mode fields are not
            // required for support and are tested later by the SSI service itself.
            var parameterIds = new List<Common.ComponentFramework.Data.ParameterIdentifier>
                               {
                                   selfCheckMemoryFieldsProvider.SelfCheckHeartRateSensorSuccessStatus,
                                   selfCheckMemoryFieldsProvider.SelfCheckHeartRateSensorAttemptedStatus,
                                   selfCheckMemoryFieldsProvider.SelfCheckMobileAppDiagnosticAttemptCounter,
                                   selfCheckMemoryFieldsProvider.SelfCheckDiagnosticSuccessStatus,
                                   selfCheckMemoryFieldsProvider.SelfCheckReceiverGrade,
                                   selfCheckMemoryFieldsProvider.SelfCheckFrontMicGrade,
                                   selfCheckMemoryFieldsProvider.SelfCheckRearMicGrade,
                                   selfCheckMemoryFieldsProvider.SelfCheckCircuitSuccessStatus
                               };

            return parameterMetadataProvider.Contains(parameterIds);
        }
    }
}
