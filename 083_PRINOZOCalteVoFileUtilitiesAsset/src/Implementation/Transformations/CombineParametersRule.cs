/*
 * Merges groups of named parameters inside a memory block into a single wider parameter, using
 * groups taken from the configured CombineParameters entries. A block qualifies when it holds
 * every name in a group. The merge then happens only when the combined width is at most 32 bits,
 * the combined mask forms one unbroken run of bits, and no part has sign or fractional bits. The
 * replacement gets a combined mask, Min, Max and Default, with each part shifted by its word and
 * element offset, and the original parameters are removed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class CombineParametersRule : ITransformRuleSet
    {
        [NeedsDependency]
        private readonly ParameterTransformationEntity _configTransforms;
        
        /// <summary>
        /// Each tuple pairs a replacement name with at least two distinct component names. The list
        /// is built and checked on first use of ParametersToCombine.
        /// </summary>
        private IReadOnlyList<Tuple<string, List<string>>> _parametersToCombine;
        private IReadOnlyList<Tuple<string, List<string>>> ParametersToCombine
        {
            get { return _parametersToCombine ?? (_parametersToCombine = FormatCombineParametersRule(_configTransforms.CombineParameters)); }
        }

        public MetadataTransformationContextPhase Phase { get; } = MetadataTransformationContextPhase.Block;

        /// <summary>
        /// True as soon as any block contains all of a group's names. The later width and
        /// contiguity checks can still stop Transform from changing anything.
        /// </summary>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            foreach (var block in context.BlockNameMap)
            {
                var parameterNamesInBlock = block.Value.Parameters.SelectToList(x => x.Name);
                foreach (var rule in ParametersToCombine)
                {
                    if (rule.Item2.IsSubsetOf(parameterNamesInBlock))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tries every group against every block. A block may receive several merges, and a group
        /// whose checks fail leaves that block unchanged.
        /// </summary>
        public void Transform(MetadataTransformationContext context)
        {
            foreach (var block in context.BlockNameMap)
            {
                var parameterNamesInBlock = block.Value.Parameters.SelectToList(x => x.Name);
                foreach (var rule in ParametersToCombine)
                {
                    if (rule.Item2.IsSubsetOf(parameterNamesInBlock))
                    {
                        CombineParametersIfPossible(block.Value, rule);
                    }
                }
            }
        }

        private static void CombineParametersIfPossible(MemoryBlock block, Tuple<string, List<string>> rule)
        {
            var components = rule.Item2.ToHashSet();
            // The parameters keep the block's own order, not the configured Index order, so
            // parameters[0] is the block's first matching parameter.
            var parameters = block.Parameters.Where(x => components.Contains(x.Name)).ToList();
            var combinedBitCount = (byte) parameters.Sum(x => x.IntegerBits);
            // The masks are merged with the same offset shifting as the values, so the result
            // shows which bits the group occupies together.
            var combinedBitMask = GetCombinedValue(parameters, block.BitsPerWord, element => element.Mask);

            // Any one of these rejects the merge silently: the summed IntegerBits exceed 32, the
            // combined mask has gaps or is zero, or any part is signed or fractional.
            if (combinedBitCount > 32 ||
                !DoParametersCoverContinuousMemorySpace(combinedBitMask) ||
                parameters.Any(x => x.SignBits != 0 || x.FractionalBits != 0))
            {
                return;
            }

            var replacement = CreateReplacementParameter(rule.Item1, combinedBitMask, block.BitsPerWord, combinedBitCount, parameters);

            // The replacement is appended at the end of the list before the components are
            // removed, so parameter order in the block changes.
            block.Parameters.Add(replacement);

            foreach (var p in parameters)
            {
                block.Parameters.Remove(p);
            }
        }

        /// <summary>
        /// Translator data, ScaleFactor and AcousticTranslatorName are copied from the first
        /// parameter. WordOffset and element Offset use the lowest values in the group, and the
        /// result is read-only if any part is.
        /// </summary>
        private static FirmwareParameter CreateReplacementParameter(string replacementName, uint combinedBitMask, uint bitsPerWord, byte sizeInBits, IReadOnlyList<FirmwareParameter> parameters)
        {
            var representativeParameter = parameters[0];

            return new FirmwareParameter
            {
                Name = replacementName,
                IntegerBits = sizeInBits,
                Translator = representativeParameter.Translator,
                TranslatorName = representativeParameter.TranslatorName,
                TranslatorData = representativeParameter.TranslatorData,
                WordOffset = parameters.Min(x => x.WordOffset),
                IsReadOnly = parameters.Any(x => x.IsReadOnly),
                AcousticTranslatorName = representativeParameter.AcousticTranslatorName,
                Elements = new List<ParameterElement>
                {
                    new ParameterElement
                    {
                        Mask = combinedBitMask,
                        ScaleFactor = representativeParameter.Elements[0].ScaleFactor,
                        Offset = parameters.SelectMany(x => x.Elements).Min(x => x.Offset),
                        Min = GetCombinedValue(parameters, bitsPerWord, element => element.Min.ToMobileCompliantUInt()),
                        Max = GetCombinedValue(parameters, bitsPerWord, element => element.Max.ToMobileCompliantUInt()),
                        Default = GetCombinedValue(parameters, bitsPerWord, element => element.Default.ToMobileCompliantUInt()),
                    }
                },
            };
        }

        /// <summary>
        /// Each element's value is shifted left by (wordOffset - minWordOffset + elementOffset -
        /// minOffset) * bitsPerWord and then ORed in. For example, with bitsPerWord 8, two 0xFF
        /// masks at word offsets 0 and 1 give 0xFFFF.
        /// </summary>
        private static uint GetCombinedValue(IReadOnlyList<FirmwareParameter> parameters, uint bitsPerWord, Func<ParameterElement, uint> propertySelector)
        {
            uint val = 0;

            var minWordOffset = parameters.Min(x => x.WordOffset);
            var minOffset = parameters.SelectMany(x => x.Elements).Min(x => x.Offset);

            foreach (var parameter in parameters)
            {
                foreach (var element in parameter.Elements)
                {
                    var bitOffset = (parameter.WordOffset - minWordOffset + (element.Offset - minOffset)) * bitsPerWord;
                    // The shift binds tighter than |, so only the selected value is shifted. A C#
                    // shift on uint uses only the low five bits of the count.
                    val = val | propertySelector(element) << (byte)bitOffset;
                }
            }

            return val;
        }

        /// <summary>
        /// Returns true only when the set bits form one contiguous run. For example, 0x0F00 passes,
        /// while 0x0F01 and 0 fail.
        /// </summary>
        private static bool DoParametersCoverContinuousMemorySpace(uint combinedBitMask)
        {
            if (combinedBitMask == 0)
            {
                return false;
            }

            int i = 0;
            const uint bit = 1u << 31;
            var stillLooking = false;
            var foundFalse = false;

            // Moves left past the leading zeros to the highest set bit. This loop ends because the
            // mask is known to be nonzero.
            while (!stillLooking)
            {
                stillLooking = (bit & (combinedBitMask << i)) != 0;
                ++i;
            }

            // Goes on through the run of set bits until it reaches the first clear bit. For
            // 0xFFFFFFFF it reaches i = 32 without finding one.
            while (!foundFalse && i < 32)
            {
                foundFalse = (bit & (combinedBitMask << i)) == 0;
                ++i;
            }

            // Any set bit below the first gap means a second run, so the mask is rejected.
            while (i < 32)
            {
                if ((bit & (combinedBitMask << i)) > 0)
                {
                    return false;
                }

                ++i;
            }

            return true;
        }

        /// <summary>
        /// Throws InvalidDataException for a blank replacement name or for fewer than two distinct
        /// component names. Components are sorted by Index before duplicates are removed.
        /// </summary>
        private static IReadOnlyList<Tuple<string, List<string>>> FormatCombineParametersRule(List<ParameterTransformationCombineParametersEntity> transformations)
        {
            var parametersToCombine = new List<Tuple<string, List<string>>>(transformations.Count);

            foreach (var transformation in transformations)
            {
                var replacementName = transformation.ReplacementParameter;
                if (string.IsNullOrWhiteSpace(replacementName))
                {
                    throw new InvalidDataException("Replacement string cannot be null or whitespace.");
                }
                    
                var componentParameterNames = transformation.ParameterComponents
                    .OrderBy(x => x.Index)
                    .Select(x => x.Name)
                    .Distinct()
                    .ToList();
                if (componentParameterNames.Count < 2)
                {
                    throw new InvalidDataException("At least two parameters are required for this rule.");
                }

                parametersToCombine.Add(Tuple.Create(replacementName, componentParameterNames));
            }

            return parametersToCombine;
        }
    }
}
