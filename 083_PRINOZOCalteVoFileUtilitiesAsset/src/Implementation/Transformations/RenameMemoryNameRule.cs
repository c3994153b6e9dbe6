/*
 * Renames block parameters whose names contain a MemoryN_Name pattern during the block phase.
 * IsApplicableTo scans every parameter of every block in the context for a match. Transform then
 * rewrites each matching name in place to a tilde, the captured digit minus one, a space and the
 * fixed text "Memory_Name Unsafe".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class RenameMemoryNameRule : ITransformRuleSet
    {
        /// <summary>
        /// Captures a single digit only, and the pattern is unanchored, so it also matches inside
        /// longer names such as "XMemory3_Name2".
        /// </summary>
        private static readonly Regex MemoryNameHarvester = new Regex(@"Memory(\d)_Name", RegexOptions.Compiled);

        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return context.BlockNameMap.Values
                .SelectMany(b => b.Parameters)
                .Any(p => p.Name != null && MemoryNameHarvester.IsMatch(p.Name));
        }

        public void Transform(MetadataTransformationContext context)
        {
            // Null names are filtered here because Regex.Match throws on null, as they are
            // in IsApplicableTo.
            var parameters = context.BlockNameMap.Values
                .SelectMany(b => b.Parameters)
                .Where(p => p.Name != null);

            foreach (var parameter in parameters)
            {
                // Use this match, retrieving the number portion from the parameter name
                var match = MemoryNameHarvester.Match(parameter.Name);

                if (match.Success)
                {
                    // For example, "Memory3_Name" becomes "~2 Memory_Name Unsafe" and
                    // "Memory0_Name" becomes "~-1 Memory_Name Unsafe".
                    parameter.Name = string.Format(CultureInfo.InvariantCulture, "~{0} {1}", int.Parse(match.Groups["1"].Value, CultureInfo.InvariantCulture) - 1, "Memory_Name Unsafe");
                }
            }
        }

        public MetadataTransformationContextPhase Phase => MetadataTransformationContextPhase.Block;
    }
}
