/*
 * Wraps another firmware metadata provider and adds an FBC_Stimulus parameter to the metadata it
 * returns. Each call looks up exactly one Xram bank and, inside it, exactly one block named
 * RAM_FeedbackCancellerInitialization2, then appends a parameter with 320 16-bit elements at
 * offsets 0 to 319. Every call appends again to whatever metadata object the wrapped provider
 * returns.
 */
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System.Collections.Generic;
using System;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    public class TeslaFirmwareProvider : IFirmwareMetadataProvider
    {
        #region Private Fields

        private readonly IFirmwareMetadataProvider _wrappedProvider;

        #endregion

        public TeslaFirmwareProvider(IFirmwareMetadataProvider wrappedProvider)
        {
            // The constructor does not check for null; a null provider fails on the first
            // GetFirmwareMetadata call.
            _wrappedProvider = wrappedProvider;
        }

        #region IFirmwareMetadataProvider Members

        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig,
                                                    ICategorizedLogger logger)
        {
            FirmwareMetadata firmwareMetadata = _wrappedProvider.GetFirmwareMetadata(firmwareConfig, logger);

            // Single throws InvalidOperationException when the bank or the block is missing or
            // appears more than once.
            MemoryBlock feedbackCancellerInitializaton = firmwareMetadata.MemoryBanks
                                                          .Single(bank => bank.Name == MemoryIdentifier.Xram.Name)
                                                          .MemoryBlocks
                                                          .Single(memBlock => memBlock.Name == "RAM_FeedbackCancellerInitialization2");

            // One sign bit plus 15 integer bits gives 16 bits, which matches the 0xFFFF mask on
            // each element.
            feedbackCancellerInitializaton.Parameters.Add(new FirmwareParameter()
                {
                    Name = "FBC_Stimulus",
                    IntegerBits = 15,
                    SignBits = 1,
                    ParameterType = ParameterType.Personalized,
                    TranslatorData = new TranslatorData
                    {
                        TranslatorName = "Linear",
                        TranslatorType = "Double",
                        TranslatorProperties = new Dictionary<string, object>
                        {
                            {"SignBitAssumed", false},
                            {"Implementation", "Linear"},
                            {"Scale", 1.0},
                            {"Intercept", 0.0}
                        }
                    },
                    Elements = Enumerable.Range(
                        0, 320).Select(i => new ParameterElement
                        {
                            ScaleFactor = Convert.ToDouble(0x8000),
                            Mask = 0xFFFF,
                            Min = double.MinValue,
                            Max = double.MaxValue,
                            Offset = (uint) i
                        }
                        ).ToList()


                });

            return firmwareMetadata;
        }

        #endregion
    }
}
