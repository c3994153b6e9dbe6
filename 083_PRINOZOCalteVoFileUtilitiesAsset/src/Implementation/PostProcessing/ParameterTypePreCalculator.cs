/*
 * Assigns a ParameterType to every parameter and bit-indexed parameter in all memory blocks of all
 * banks. Regular parameters whose name appears in the common TreatAsIntegers transformation list
 * are forced to Integer. All others, including every bit-indexed parameter, get whatever
 * ParameterTypeCalculator computes from the parameter.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using System;
using System.Linq;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.PostProcessing
{
    public class ParameterTypePreCalculator : IMetadataPostProcessor
    {
        public void UpdateMetadataProperties(PRINOZO.Common.Parameters.MemoryModel.Entity.FirmwareMetadata metadata, FirmwarePlatform platform)
        {
            if (metadata?.MemoryBanks == null)
            {
                throw new ArgumentNullException(nameof(metadata), "Metadata object cannot be null.");
            }
            // The names are collected into a set once per call, so each check below is an exact
            // name lookup.
            var treatAsIntegerParameters = PhysicalTransformationDataProvider.Common.Transformations.TreatAsIntegers.Select(x => x.Name).ToHashSet();
            foreach (var bank in metadata.MemoryBanks)
            {
                foreach (var memoryBlock in bank.MemoryBlocks)
                {
                    foreach (var param in memoryBlock.Parameters)
                    {
                        if(treatAsIntegerParameters.Contains(param.Name))
                        {
                            param.ParameterType = PRINOZO.Common.Parameters.MemoryModel.Entity.ParameterType.Integer;
                        }
                        else
                        {
                            param.ParameterType = ParameterTypeCalculator.CalculateParameterType(param);
                        }
                    }

                    // Bit-indexed parameters are not checked against the integer name set.
                    foreach (var bitParam in memoryBlock.BitIndexedParameters)
                    {
                        bitParam.ParameterType = ParameterTypeCalculator.CalculateParameterType(bitParam);
                    }
                }
            }
        }
    }
}
