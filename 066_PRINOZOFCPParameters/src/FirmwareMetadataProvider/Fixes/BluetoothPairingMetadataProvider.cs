/*
 * Wraps another metadata provider and, for two exact firmware configuration versions, appends two
 * fixed key store memory blocks to a Bluetooth bank when that bank lacks either of them.
 * GetFirmwareMetadata first takes the metadata from the wrapped provider. It then picks the bank
 * name by platform and checks the version list. Only for a listed version does it ask
 * NeedsBlePairingFix whether a block is absent. The appended blocks come from a static list built
 * once for the type. The returned object is the one the wrapped provider produced, changed in
 * place.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Translator;
using ParameterType = PRINOZO.Common.Parameters.MemoryModel.Entity.ParameterType;


namespace PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes 
{
    /// <summary>
    /// Implements IFirmwareMetadataProvider by delegation, so it can be stacked with other
    /// providers. Its output is the wrapped provider's metadata plus, at most, the fixed data held
    /// in the static fields below.
    /// </summary>
    public class BluetoothPairingMetadataProvider : IFirmwareMetadataProvider
    {
        /// <summary>
        /// Source of all metadata this class returns. The class never builds metadata itself; it
        /// only adds the two blocks from BleFixRelatedMemoryBlocks.
        /// </summary>
        private readonly IFirmwareMetadataProvider _wrapped;

        /// <summary>
        /// Only stores the provider to decorate. Nothing is fetched or checked until
        /// GetFirmwareMetadata runs.
        /// </summary>
        public BluetoothPairingMetadataProvider(IFirmwareMetadataProvider wrapped)
        {
            _wrapped = wrapped;
        }

        /// <inheritdoc cref="IFirmwareMetadataProvider.GetFirmwareMetadata" />
        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            // The wrapped provider runs first, with the same version and logger. Any changes it
            // makes are already in place when the key store blocks are checked below.
            var metadata = _wrapped.GetFirmwareMetadata(firmwareConfig, logger);

            // When IsPiccolo returns true, the bank searched is the one named by
            // BleRadioNonVolatile; otherwise it is the one named by BluetoothEeprom. Only the
            // identifier's Name is used after this point.
            var targetMemoryIdentifier = firmwareConfig.FirmwarePlatform.IsPiccolo()
                                             ? MemoryIdentifier.BleRadioNonVolatile
                                             : MemoryIdentifier.BluetoothEeprom;
            // Banks are matched by name ignoring case. If several names differ only in case, the
            // first in list order is taken.
            var bluetoothMemoryBank = metadata.MemoryBanks.FirstOrDefault(b =>
                    b.Name.Equals(targetMemoryIdentifier.Name, System.StringComparison.OrdinalIgnoreCase));

            // The && short-circuits, so NeedsBlePairingFix runs only for a version in
            // InvalidFwConfigs. For example, 9.1.0.14.1 reaches the block check, while 9.1.0.15.0
            // returns the metadata without the bank being inspected. Membership uses
            // List.Contains, so the match rests on how FirmwareConfigurationVersion defines
            // equality.
            if (InvalidFwConfigs.Contains(firmwareConfig) && NeedsBlePairingFix(bluetoothMemoryBank)) {
                // Logged only on the path that appends blocks. A log without this line therefore
                // shows the key store fix was skipped for that call.
                logger.Debug("Appending BLE pairing related memory blocks to firmware metadata.");
                // Both blocks are appended together whenever either name is missing. They go after
                // the blocks the wrapped provider defined, and they come from the single static
                // list shared by every call.
                bluetoothMemoryBank.MemoryBlocks.AddRange(BleFixRelatedMemoryBlocks);
            }

            // The same metadata object is returned whether or not it was changed, so the result
            // alone does not show if the fix applied.
            return metadata;
        }

        /// <summary>
        /// <para>Added NVM Key Store Memory blocks accounting for Bluetooth key storage from FW config 9.1.0.14.0 to FW config 9.5.0.9.0</para>
        /// <para>Removed BCM_KeyStore_1 starting in FW config 9.5.0.10 and later due to changes in firmware (this is needed for FW configs prior to 9.5.0.10)</para>
        /// <para>Removed BCM_KeyStore_2 starting in FW config 9.6.0.4 and later due to changes in firmware (this is needed for FW configs prior to 9.6.0.4)</para>
        /// </summary>
        /// <param name="bank">The Bluetooth memory bank to check.</param>
        /// <returns>False only when both key store blocks are already present.</returns>
        private static bool NeedsBlePairingFix(MemoryBank bank)
        {
            // Both lookups compare names ignoring case, so a bank that already holds
            // "bcm_keystore_1" counts as having BCM_KeyStore_1.
            var keyStore1 = bank.MemoryBlocks.FirstOrDefault(block =>
                block.Name.Equals("BCM_KeyStore_1", System.StringComparison.OrdinalIgnoreCase));

            // Trace: in a bank holding only BCM_KeyStore_2, the lookup here finds that block but
            // keyStore1 is null. The condition is then false and true is returned below.
            if (bank.MemoryBlocks.FirstOrDefault(block =>
                    block.Name.Equals("BCM_KeyStore_2", System.StringComparison.OrdinalIgnoreCase)) != null && keyStore1 != null)
            {
                // Reached only when both names are found. This is the only path that tells the
                // caller to leave the bank as it is.
                return false;
            }

            // Any other case, including a bank with no blocks at all, reports that the fix is
            // needed.
            return true;
        }

        /// <summary>
        /// The exact versions that get the fix. A version not equal to one of these two passes
        /// through unchanged, whatever the bank contains.
        /// </summary>
        private static readonly List<FirmwareConfigurationVersion> InvalidFwConfigs = new List<FirmwareConfigurationVersion>
                                                                                      {
                                                                                          new FirmwareConfigurationVersion(9,1,0,14,0),
                                                                                          new FirmwareConfigurationVersion(9,1,0,14,1)
                                                                                      };

        /// <summary>
        /// Declared as IEnumerable but backed by a List built once when the type initializes.
        /// AddRange enumerates it again on each fix.
        /// </summary>
        private static readonly IEnumerable<MemoryBlock> BleFixRelatedMemoryBlocks = new List<MemoryBlock>
                                                                                     {
                                                                                         new MemoryBlock
                                                                                         {
                                                                                             // 8 bits per word times 4 words gives 32 bits, which
                                                                                             // matches the 32 integer bits of BlePairArray. That
                                                                                             // one parameter therefore spans the whole block from
                                                                                             // word offset 0.
                                                                                             Name = "BCM_KeyStore_1",
                                                                                             BitsPerWord = 8,
                                                                                             Offset = 2820,
                                                                                             SizeInWords = 4,
                                                                                             Parameters = new List<FirmwareParameter>
                                                                                                          {
                                                                                                              new FirmwareParameter
                                                                                                              {
                                                                                                                  // A Linear translator with Scale 1.0, Intercept 0.0
                                                                                                                  // and SignBitAssumed false leaves stored values
                                                                                                                  // unscaled and unsigned. ParameterType UnsignedInt
                                                                                                                  // agrees with the UInt32 translator type.
                                                                                                                  Name = "BlePairArray",
                                                                                                                  IntegerBits = 32,
                                                                                                                  WordOffset = 0,
                                                                                                                  IsReadOnly = false,
                                                                                                                  TranslatorData = new TranslatorData
                                                                                                                                   {
                                                                                                                                       TranslatorName = "Linear",
                                                                                                                                       TranslatorType = "UInt32",
                                                                                                                                       TranslatorProperties =
                                                                                                                                           new Dictionary<string, object>
                                                                                                                                           {
                                                                                                                                               {"SignBitAssumed", false},
                                                                                                                                               {"Implementation", "Linear"},
                                                                                                                                               {"Scale", 1.0},
                                                                                                                                               {"Intercept", 0.0}
                                                                                                                                           }
                                                                                                                                   },
                                                                                                                  ParameterType = ParameterType.UnsignedInt,
                                                                                                                  Elements = new List<ParameterElement>
                                                                                                                             {
                                                                                                                                 new ParameterElement
                                                                                                                                 {
                                                                                                                                     // Four elements at Offsets 0 to 3 split the 32-bit
                                                                                                                                     // array into four 8-bit pieces. Each has mask 255,
                                                                                                                                     // limits 0..255 and default 0.
                                                                                                                                     Offset = 0,
                                                                                                                                     Mask = 255,
                                                                                                                                     Min = 0,
                                                                                                                                     Max = 255,
                                                                                                                                     Default = 0
                                                                                                                                 },
                                                                                                                                 new ParameterElement
                                                                                                                                 {
                                                                                                                                     Offset = 1,
                                                                                                                                     Mask = 255,
                                                                                                                                     Min = 0,
                                                                                                                                     Max = 255,
                                                                                                                                     Default = 0
                                                                                                                                 },
                                                                                                                                 new ParameterElement
                                                                                                                                 {
                                                                                                                                     Offset = 2,
                                                                                                                                     Mask = 255,
                                                                                                                                     Min = 0,
                                                                                                                                     Max = 255,
                                                                                                                                     Default = 0
                                                                                                                                 },
                                                                                                                                 new ParameterElement
                                                                                                                                 {
                                                                                                                                     Offset = 3,
                                                                                                                                     Mask = 255,
                                                                                                                                     Min = 0,
                                                                                                                                     Max = 255,
                                                                                                                                     Default = 0
                                                                                                                                 }
                                                                                                                             }
                                                                                                              }
                                                                                                          }
                                                                                         },
                                                                                         new MemoryBlock
                                                                                         {
                                                                                             Name = "BCM_KeyStore_2",
                                                                                             BitsPerWord = 8,
                                                                                             Offset = 2056,
                                                                                             SizeInWords = 1,
                                                                                             Parameters = new List<FirmwareParameter>
                                                                                                          {
                                                                                                              new FirmwareParameter
                                                                                                              {
                                                                                                                  // A single 8-bit parameter over the block's one
                                                                                                                  // 8-bit word. It reuses the same unscaled linear
                                                                                                                  // UInt32 translator settings as BlePairArray.
                                                                                                                  Name = "BCM_LastByte",
                                                                                                                  IntegerBits = 8,
                                                                                                                  WordOffset = 0,
                                                                                                                  IsReadOnly = false,
                                                                                                                  TranslatorData = new TranslatorData
                                                                                                                                   {
                                                                                                                                       TranslatorName = "Linear",
                                                                                                                                       TranslatorType = "UInt32",
                                                                                                                                       TranslatorProperties =
                                                                                                                                           new Dictionary<string, object>
                                                                                                                                           {
                                                                                                                                               {"SignBitAssumed", false},
                                                                                                                                               {"Implementation", "Linear"},
                                                                                                                                               {"Scale", 1.0},
                                                                                                                                               {"Intercept", 0.0}
                                                                                                                                           }
                                                                                                                                   },
                                                                                                                  ParameterType = ParameterType.UnsignedInt,
                                                                                                                  Elements = new List<ParameterElement>
                                                                                                                             {
                                                                                                                                 new ParameterElement
                                                                                                                                 {
                                                                                                                                     // Unlike the four BlePairArray elements, this
                                                                                                                                     // element sets no Default, so it keeps the value
                                                                                                                                     // ParameterElement starts with.
                                                                                                                                     Offset = 0,
                                                                                                                                     Mask = 255,
                                                                                                                                     Min = 0,
                                                                                                                                     Max = 255,
                                                                                                                                 }
                                                                                                                             }
                                                                                                              }
                                                                                                          }
                                                                                         }
                                                                                     };
    }
}
