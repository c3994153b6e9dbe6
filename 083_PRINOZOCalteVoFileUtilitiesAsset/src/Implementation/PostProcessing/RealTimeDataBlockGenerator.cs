/*
 * Attaches a real-time data block to firmware metadata, built from a memory block named "RAM_RTD".
 * The first bank that holds such a block is deep-copied and cut down to that block at offset zero.
 * If no bank has one and the platform is not G2V5, a copy of a built-in default layout is used
 * instead; on G2V5 the metadata is then left unchanged. The chosen metadata is wrapped in a
 * RealTimeDataBlock, passed through ParameterTypePreCalculator, and assigned to the source. The
 * default layout is built once, on first use, into a static field by means of ElementRepeater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.PostProcessing
{
	public class RealTimeDataBlockGenerator : IMetadataPostProcessor
    {
        /// <summary>
        /// A null metadata or a null MemoryBanks list throws ArgumentNullException before any work
        /// is done.
        /// </summary>
        public void UpdateMetadataProperties(FirmwareMetadata metadata, FirmwarePlatform platform)
        {
            if (metadata?.MemoryBanks == null)
            {
                throw new ArgumentNullException(nameof(metadata), "Metadata object cannot be null.");
            }

            // Only the first bank that contains a RAM_RTD block is used; any later matching banks
            // are ignored.
            var rtdBank = metadata.MemoryBanks
                .FirstOrDefault(bank => bank.MemoryBlocks.Any(block => block.Name == "RAM_RTD"));

            FirmwareMetadata rtdMetadata = null;

            if (rtdBank != null)
            {
                // The bank is deep-cloned so that removing blocks and resetting the offset do not
                // alter the caller's bank.
                var rtdMbCopy = rtdBank.DeepClone();
                // Every RAM_RTD block in the bank survives this filter. First() cannot fail
                // because the bank was chosen for having at least one, and only that first block
                // has its offset set to zero.
                rtdMbCopy.MemoryBlocks.RemoveAll(mb => mb.Name != "RAM_RTD");
                rtdMbCopy.MemoryBlocks.First().Offset = 0;

                rtdMetadata = new FirmwareMetadata { MemoryBanks = new List<MemoryBank> { rtdMbCopy } };
            }
            else if (platform != FirmwarePlatform.G2V5)
            {
                // Each default bank is deep-cloned per call so that the version assignment and the
                // pre-calculation below work on a fresh copy.
                rtdMetadata = new FirmwareMetadata { MemoryBanks = DefaultResult.MemoryBanks.Select(bank => bank.DeepClone()).ToList() };
            }

            // The value is null only when no bank has a RAM_RTD block and the platform is G2V5. In
            // that case metadata.RealTimeDataBlock keeps whatever value it already had.
            if (rtdMetadata != null)
            {
                // The real-time metadata takes on the source's configuration version. When the
                // cached default is used, only a per-call copy of it is changed.
                rtdMetadata.FirmwareConfigurationVersion = metadata.FirmwareConfigurationVersion;

                var realTimeDataBlock = new RealTimeDataBlock(rtdMetadata);
                var parameterTypePreCalculator = new ParameterTypePreCalculator();
                // The pre-calculator runs on the metadata held by the new RealTimeDataBlock, with
                // the same platform that was passed in.
                parameterTypePreCalculator.UpdateMetadataProperties(realTimeDataBlock.RealTimeDataFirmwareMetadata, platform);

                metadata.RealTimeDataBlock = realTimeDataBlock;
            }
        }

        /// <summary>
        /// Backing field for DefaultResult; it stays null until the first read and is then reused
        /// for every later call.
        /// </summary>
        private static FirmwareMetadata _defaultResult;
		/// <summary>
		/// Builds the fallback layout: one YRAM bank holding one RAM_RTD block with six parameters.
		/// Callers receive the shared instance and must clone it before changing it, as
		/// UpdateMetadataProperties does.
		/// </summary>
		private static FirmwareMetadata DefaultResult
        {
            get
            {
                if (_defaultResult == null)
                {
                    // The word size is 24 / 8 = 3 bytes, so 6144 bytes hold 2048 words.
                    var rtdBank = new MemoryBank
                    {
                        Name = "YRAM",
                        SizeInBytes = 6144,
                        WordSize = 24 / 8,
                        IsVolatile = true
                    };

                    // 0x12 is 18 words of 24 bits. The parameter word offsets below (0x0, 0x10,
                    // 0x11) all fall inside this range, with 0x11 = 17 as the last word.
                    var rtdBlock = new MemoryBlock
                    {
                        Name = "RAM_RTD",
                        SizeInWords = 0x12,
                        BitsPerWord = 24,
                        IsBigEndian = false,
                    };

                    // Parameters at word offset 0 have 16 elements with element offsets 0 to 15,
                    // one byte lane each: EnvironmentAdaptationGain uses mask 0xFF (bits 0–7),
                    // MECOFinalGain uses 0xFF00 (bits 8–15) and MECEnvelope uses 0xFF0000 (bits
                    // 16–23). Word offset 0x10 is shared by EnvironmentAdaptationStatus (mask 0x7,
                    // bits 0–2) and sixteen expansion status bits (bits 8–23), so their masks do
                    // not overlap.
                    rtdBlock.Parameters.AddRange(new[]
                    {
                        new FirmwareParameter
                        {
                            // A single element that reads bits 8–15 (mask 0xFF00) of the last word
                            // in the block.
                            WordOffset = 0x11,
                            Name = "RTD_BroadbandInputLevel",
                            IntegerBits = 7,
                            FractionalBits = 1,
                            TranslatorName = "Linear",
                            TranslatorData = new TranslatorData
                            {
                                TranslatorName = "Linear",
                                TranslatorType = "Double",
                                TranslatorProperties = new Dictionary<string, object>
                                {
                                    {"SignBitAssumed", true},
                                    {"Implementation", "Linear"},
                                    {"Scale", 1.0d},
                                    {"Intercept", 0.0d}
                                }
                            },
                            Elements = ElementRepeater
                            (
                                1,
                                i => 0xFF00,
                                i => 0x00,
                                -96.33113829,
                                -0.3763,
                                -0.3763,
                                1.32877
                            )
                        },
                        new FirmwareParameter
                        {
                            WordOffset = 0x0,
                            Name = "RTD_EnvironmentAdaptationGain",
                            IntegerBits = 3,
                            FractionalBits = 5,
                            TranslatorName = "Linear",
                            TranslatorData = new TranslatorData
                            {
                                TranslatorName = "Linear",
                                TranslatorType = "Double",
                                TranslatorProperties = new Dictionary<string, object>
                                {
                                    {"SignBitAssumed", false},
                                    {"Implementation", "Linear"},
                                    {"Scale", -0.166112956811},
                                    {"Intercept", 0.0}
                                }
                            },
                            Elements = ElementRepeater
                            (
                                16,
                                i => 0xFF,
                                i => (uint)i,
                                -47.98,
                                0.0,
                                0.0,
                                1.0
                            )
                        },
                        new FirmwareParameter
                        {
                            WordOffset = 0x10,
                            Name = "RTD_EnvironmentAdaptationStatus",
                            IntegerBits = 3,
                            TranslatorName = "Linear",
                            TranslatorData = new TranslatorData
                            {
                                TranslatorName = "Linear",
                                TranslatorType = "UInt32",
                                TranslatorProperties = new Dictionary<string, object>
                                {
                                    {"SignBitAssumed", false},
                                    {"Implementation", "Linear"},
                                    {"Scale", 1.0},
                                    {"Intercept", 0.0}
                                }
                            },
                            Elements = ElementRepeater
                            (
                                1,
                                i => 0x7,
                                i => 0x00,
                                0.0,
                                6.0,
                                0.0,
                                1.0
                            )
                        },
                        new FirmwareParameter
                        {
                            WordOffset = 0x10,
                            Name = "RTD_ExpansionStatusBits",
                            IntegerBits = 1,
                            TranslatorName = "Linear",
                            TranslatorData = new TranslatorData
                            {
                                TranslatorName = "Linear",
                                TranslatorType = "Boolean",
                                TranslatorProperties = new Dictionary<string, object>
                                {
                                    {"SignBitAssumed", false},
                                    {"Implementation", "Linear"}
                                }
                            },
                            Elements = GetExpansionStatusElements()
                        },
                        new FirmwareParameter
                        {
                            WordOffset = 0x0,
                            Name = "RTD_MECEnvelope",
                            IntegerBits = 7,
                            FractionalBits = 1,
                            TranslatorName = "Linear",
                            TranslatorData = new TranslatorData
                            {
                                TranslatorName = "Linear",
                                TranslatorType = "Double",
                                TranslatorProperties = new Dictionary<string, object>
                                {
                                    {"SignBitAssumed", true},
                                    {"Implementation", "Linear"},
                                    {"Scale", 1.0d},
                                    {"Intercept", 0.0d}
                                }
                            },
                            Elements = ElementRepeater
                            (
                                16,
                                i => 0xFF0000,
                                i => (uint)i,
                                -96.33113829,
                                -0.3763,
                                -0.3763,
                                1.32877
                            )
                        },
                        new FirmwareParameter
                        {
                            WordOffset = 0x0,
                            Name = "RTD_MECOFinalGain",
                            IntegerBits = 4,
                            FractionalBits = 4,
                            TranslatorName = "Linear",
                            TranslatorData = new TranslatorData
                            {
                                TranslatorName = "Linear",
                                TranslatorType = "Double",
                                TranslatorProperties = new Dictionary<string, object>
                                {
                                    {"SignBitAssumed", false},
                                    {"Implementation", "Linear"},
                                    {"Scale", 0.166112956811},
                                    {"Intercept", 4.0004}
                                }
                            },
                            Elements = ElementRepeater
                            (
                                16,
                                i => 0xFF00,
                                i => (uint)i,
                                -24.0824,
                                71.8709,
                                0.0,
                                1.0
                            )
                        }
                    });

                    rtdBank.MemoryBlocks.Add(rtdBlock);
                    _defaultResult = new FirmwareMetadata();
                    _defaultResult.MemoryBanks.Add(rtdBank);
                }

                return _defaultResult;
            }
        }

        /// <summary>
        /// Produces 16 single-bit Boolean elements, each with offset 0 and a range of 0 to 1. The
        /// first eight cover bits 16–23 (i = 0 gives 0x10000 and i = 7 gives 0x800000), and the
        /// next eight cover bits 8–15.
        /// </summary>
        private static List<ParameterElement> GetExpansionStatusElements()
        {
            var elementList = ElementRepeater
            (
                8,
                i => 1U << (i + 16),
                i => 0,
                0.0,
                1.0,
                0.0,
                1.0
            );

            // The bits 8–15 group is appended after the bits 16–23 group, so element order does
            // not follow bit order.
            elementList.AddRange
            (
                ElementRepeater
                (
                    8,
                    i => 1U << (i + 8),
                    i => 0,
                    0.0,
                    1.0,
                    0.0,
                    1.0
                )
            );

            return elementList;
        }

        /// <summary>
        /// Builds howMany elements whose mask and offset are computed from the index, while min,
        /// max, default and scale factor are the same for every element. For example, howMany 2
        /// with mask i =&gt; 1U &lt;&lt; i gives masks 1 and 2. A howMany of zero or less returns
        /// an empty list.
        /// </summary>
        private static List<ParameterElement> ElementRepeater(int howMany, Func<int, uint> mask, Func<int, uint> offset,
	        double min, double max, double defaultValue, double scaleFactor)
        {
            var result = new List<ParameterElement>();

            for (var i = 0; i < howMany; i++)
            {
                result.Add(new ParameterElement
                {
                    Mask = mask(i),
                    Offset = offset(i),
                    Min = min,
                    Max = max,
                    Default = defaultValue,
                    ScaleFactor = scaleFactor
                });
            }

            return result;
        }
    }
}
