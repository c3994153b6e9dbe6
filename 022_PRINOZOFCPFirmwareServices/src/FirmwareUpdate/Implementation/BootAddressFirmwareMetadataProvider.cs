/*
 * Wraps another firmware metadata provider, taking the metadata it returns and adding a Boot
 * Address parameter to the EEPROM system data area block, plus two checksum parameters on the Roxo
 * platform. The boot address width follows the EEPROM size: when half the bank size exceeds
 * 0x10000 the maximum is 0xffffff with a wider range, otherwise 0xffff in two bytes. Every added
 * parameter uses the same linear UInt32 translator with scale 1 and intercept 0. Its elements
 * carry a mask and maximum that cover the full element width unless a maximum is given.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    public class BootAddressFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        /// <summary>
        /// Compared with half the EEPROM bank size. Example: a 262144-byte bank halves to 131072,
        /// which is above 65536, so it takes the wide branch; a 131072-byte bank halves to exactly
        /// 65536 and takes the two-byte branch.
        /// </summary>
        private const int Max2ByteAddressable = 0x10000;
        private readonly IFirmwareMetadataProvider _wrappedProvider;
        
        public BootAddressFirmwareMetadataProvider(IFirmwareMetadataProvider wrappedProvider)
        {
            _wrappedProvider = wrappedProvider;
        }
        
        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            logger.Debug("Appending boot address to firmware metadata.");
            // The wrapped provider's metadata object is modified in place and returned.
            return AppendBootAddress(_wrappedProvider.GetFirmwareMetadata(firmwareConfig, logger), firmwareConfig.FirmwarePlatform);
        }
        
        private static FirmwareMetadata AppendBootAddress(FirmwareMetadata metadata, FirmwarePlatform platrofrm)
        {
            // Single throws unless there is exactly one EEPROM bank, and the same holds for the
            // system data area block inside it.
            var eepromBank = metadata.MemoryBanks.Single(bank => bank.Name == MemoryIdentifier.Eeprom.Name);
            var systemDataArea = eepromBank.MemoryBlocks.Single(block => block.Name == "EEPROM_SystemDataArea");
            
            int maxBootAddress;
            AddressRange addressRange;
            if (eepromBank.SizeInBytes / 2 > Max2ByteAddressable)
            {
                maxBootAddress = 0xffffff;
                addressRange = BootAddressRange(maxBootAddress);
                // With 2-byte words, the range becomes two bytes starting at byte 2, which is word
                // 1 once divided by BytesPerWord below.
                if (systemDataArea.BytesPerWord == 2)
                {
                    addressRange = new AddressRange(2, 2, AddressUnit.Byte);
                }
            }
            else
            {
                // BootAddressRange(0xffff) yields two bytes starting at byte 0.
                maxBootAddress = 0xffff;
                addressRange = BootAddressRange(maxBootAddress);
            }
            
            // IntegerBits comes from the range's bit count, and WordOffset converts the byte index
            // to words; for example, byte index 2 with 2-byte words gives word offset 1.
            var bootAddressParameter = new FirmwareParameter
            {
                Name = "Boot Address",
                IntegerBits = (byte) addressRange.BitCount,
                WordOffset = (uint) addressRange.ByteIndex / systemDataArea.BytesPerWord,
                TranslatorName = "Linear",
                TranslatorData = new TranslatorData
                {
                    TranslatorName = "Linear",
                    TranslatorType = "UInt32",
                    TranslatorProperties = new()
                    {
                        ["SignBitAssumed"] = false,
                        ["Implementation"] = "Linear",
                        ["Scale"] = 1.0,
                        ["Intercept"] = 0.0
                    }
                },
                Elements = new()
                {
                    NewParameterElement(0, addressRange.ByteCount, (uint?) maxBootAddress)
                }
            };
            
            // The type is calculated only after the parameter is fully populated, because the
            // calculator receives the whole parameter.
            bootAddressParameter.ParameterType = ParameterTypeCalculator.CalculateParameterType(bootAddressParameter);
            systemDataArea.Parameters.Add(bootAddressParameter);

            // The checksum parameters are added after the boot address, so on Roxo the block gains
            // Boot Address, SDA Checksum and SDA Checksum Contributors, in that order.
            if (platrofrm == FirmwarePlatform.Roxo)
            {
                AddRoxoSdaChecksumParameters(systemDataArea);
            }

            return metadata;
        }

        public static AddressRange BootAddressRange(int maxBootAddress)
        {
            // GetMaximumValue(2) is 0xFFFF, so a larger maximum gives three bytes starting at byte
            // 1; otherwise the result is two bytes starting at byte 0.
            if (maxBootAddress > GetMaximumValue(2))
            {
                return new AddressRange(1, 3, AddressUnit.Byte);
            }

            return new AddressRange(0, 2, AddressUnit.Byte);
        }

        private static void AddRoxoSdaChecksumParameters(MemoryBlock systemDataAreaBlock)
        {
            var checksumParameter = new FirmwareParameter
            {
                Name = "SDA Checksum",
                IntegerBits = 16,
                WordOffset = 7, // SDA contains 2-byte words, so hardcode in parameters are word 7
                TranslatorName = "Linear",
                TranslatorData = new TranslatorData
                {
                    TranslatorName = "Linear",
                    TranslatorType = "UInt32",
                    TranslatorProperties = new()
                    {
                        ["SignBitAssumed"] = false,
                        ["Implementation"] = "Linear",
                        ["Scale"] = 1.0,
                        ["Intercept"] = 0.0
                    }
                },
                Elements = new()
                {
                    NewParameterElement(0, 2)
                }
            };
            
            // The checksum is a single 16-bit element at word 7 whose mask and maximum are both
            // 0xFFFF.
            checksumParameter.ParameterType = ParameterTypeCalculator.CalculateParameterType(checksumParameter);

            var checksumContributors = new List<ParameterElement>();
            // Example: a 16-word system data area yields 15 contributor elements at offsets 0 to
            // 14, each two bytes wide with maximum 0xFFFF; a size of 0 words yields none.
            for (var i = 0; i < systemDataAreaBlock.SizeInWords - 1; i++)
            {
                // SDA contains 2-byte words, and allocates 2 words for the checksum value, so reduce the total number of elements in SDA by 1.
                checksumContributors.Add(NewParameterElement(i, 2));
            }

            var checksumContributorsParameter = new FirmwareParameter
            {
                Name = "SDA Checksum Contributors",
                IntegerBits = 16,
                WordOffset = 0,
                TranslatorName = "Linear",
                TranslatorData = new TranslatorData
                {
                    TranslatorName = "Linear",
                    TranslatorType = "UInt32",
                    TranslatorProperties = new()
                    {
                        ["SignBitAssumed"] = false,
                        ["Implementation"] = "Linear",
                        ["Scale"] = 1.0,
                        ["Intercept"] = 0.0
                    }
                },
                Elements = checksumContributors
            };

            checksumContributorsParameter.ParameterType = ParameterTypeCalculator.CalculateParameterType(checksumContributorsParameter);
            // Both parameters are added only after their types are calculated, with the checksum
            // placed ahead of its contributors.
            systemDataAreaBlock.Parameters.Add(checksumParameter);
            systemDataAreaBlock.Parameters.Add(checksumContributorsParameter);
        }
        
        private static ParameterElement NewParameterElement(int offset, int bytes, uint? maximumValue = null)
        {
            // Without an explicit maximum, the mask and maximum cover every bit of the element's
            // bytes; for example, 2 bytes gives 0xFFFF.
            var elementMaximum = maximumValue ?? GetMaximumValue(bytes);

            return new ParameterElement
            {
                Offset = (uint) offset,
                Mask = elementMaximum,
                Min = 0,
                Max = elementMaximum,
                ScaleFactor = 1
            };
        }

        private static uint GetMaximumValue(int byteCount)
        {
            // The shift is done on a long so that 4 bytes gives (1 << 32) - 1 = 0xFFFFFFFF without
            // int overflow, while 0 bytes gives 0.
            return (uint) ((1L << byteCount * 8) - 1);
        }
    }
}
