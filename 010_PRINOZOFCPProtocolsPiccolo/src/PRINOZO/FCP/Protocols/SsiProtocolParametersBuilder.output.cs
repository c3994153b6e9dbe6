/*
 * Collects optional SSI protocol settings through chained With methods, then in
 * CreateProtocolAsync resolves an application ID and passes everything to
 * Factory.CreateProtocolAsync. The ID comes from WithApplicationId if it was called, otherwise
 * from asking the connected device, and Piccolo IDs are rejected before any protocol is created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Builder which allows the constructions of an <see cref="IProtocol" /> instance using a fluent interface.
    /// </summary>
    public class SsiProtocolParametersBuilder : ProtocolParametersBuilder, ISsiProtocolParametersBuilder
    {
        private readonly IDeviceConnection _deviceConnection;
        private string? _assemblyDirectoryOverride;
        private IDirectoryService? _directoryService;
        private HashSet<Type>? _availableSsiProtocols;
        /// <summary>
        /// Null until WithApplicationId is called; while it is null, CreateProtocolAsync queries
        /// the device instead.
        /// </summary>
        private int? _applicationId;

        internal SsiProtocolParametersBuilder(IDeviceConnection deviceConnection, ProtocolParametersBuilder baseBuilder)
            : base(baseBuilder)
        {
            _deviceConnection = deviceConnection;
        }

        /// <summary>
        /// Each With method overwrites the earlier value and returns this builder, so the last call
        /// wins.
        /// </summary>
        public ISsiProtocolParametersBuilder WithApplicationId(int applicationId)
        {
            _applicationId = applicationId;
            return this;
        }

        public ISsiProtocolParametersBuilder WithAssemblyDirectoryOverride(string assemblyDirectoryOverride)
        {
            _assemblyDirectoryOverride = assemblyDirectoryOverride;
            return this;
        }

        public ISsiProtocolParametersBuilder WithDirectoryService(IDirectoryService directoryService)
        {
            _directoryService = directoryService;
            return this;
        }

        public ISsiProtocolParametersBuilder WithAvailableSsiProtocols(HashSet<Type> availableSsiProtocols)
        {
            _availableSsiProtocols = availableSsiProtocols;
            return this;
        }

        public async Task<IProtocol> CreateProtocolAsync(IIdentifyCommandFactory? identifyCommandFactory = null)
        {
            // When an ID was supplied, the device round trip is skipped and that ID is used as is,
            // without being compared with the device's answer.
            var applicationId = _applicationId ?? await _deviceConnection.IdentifyApplicationIdAsync(Logger, identifyCommandFactory).ConfigureAwait(false);

            // The check applies to both a supplied and a queried ID, so a Piccolo ID passed to
            // WithApplicationId also throws.
            if (Protocol.IsPiccoloProtocolApplicationId(applicationId))
            {
                throw new InvalidOperationException("This function can only be used for SSI devices. The attached device is a Piccolo device.");
            }

            // Optional settings that were never set are passed on as null.
            return await Factory.CreateProtocolAsync(
                _deviceConnection,
                applicationId,
                null,
                false,
                _assemblyDirectoryOverride,
                Logger,
                _directoryService,
                _availableSsiProtocols).ConfigureAwait(false);
        }
    }
}
