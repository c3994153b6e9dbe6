/*
 * Picks the one decryption entry whose firmware version list contains the requested version, and
 * wraps it together with the protocol data directory into a DecryptionData.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using JetBrains.Annotations;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    [PublicAPI]
    public class DecryptionDataProvider : IDecryptionDataProvider
    {
        public const string DefaultFileName = "DecryptionData.xml";

        private readonly string _protocolDataDirectory;
        private readonly DecryptionDataCollectionEntity _decryptionDataCollection;

        public DecryptionDataProvider(DecryptionDataCollectionEntity decryptionDataCollection, string protocolDataDirectory)
        {
            _decryptionDataCollection = decryptionDataCollection.ThrowIfNull(nameof(decryptionDataCollection));
            _protocolDataDirectory = protocolDataDirectory.ThrowIfNullOrWhiteSpace(nameof(protocolDataDirectory));
        }

        public IDecryptionData GetDecryptionDataFor(PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersion firmwareVersion)
        {
            firmwareVersion.ThrowIfNull(nameof(firmwareVersion));
            // SingleOrDefault throws InvalidOperationException when more than one entry lists the
            // version. It returns null when no entry does. Matching relies on FirmwareVersion
            // equality.
            DecryptionDataEntity entry = _decryptionDataCollection.DecryptionData.SingleOrDefault(x => x.FirmwareVersions.Contains(firmwareVersion));
            // The no-match case is turned into an exception, so callers never receive null from
            // this method.
            if (entry == null)
            {
                throw new System.InvalidOperationException(Invariant($"No single decryption module is defined for firmware version {firmwareVersion}."));
            }

            return new DecryptionData(entry, _protocolDataDirectory);
        }
    }
}
