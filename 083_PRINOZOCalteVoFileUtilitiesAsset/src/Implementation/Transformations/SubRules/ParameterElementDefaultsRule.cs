/*
 * Overrides the minimum, maximum and default values on a parameter's elements from an alteration.
 * The rule applies when the alteration carries any of these values itself or for at least one
 * listed element index. Alter first writes the alteration-wide values to every element, then
 * applies the per-index values, so an index entry overrides the shared value for that element.
 */
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class ParameterElementDefaultsRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration)
        {
            if (alteration.ElementIndices != null && alteration.ElementIndices
                    .Any(x => x.MaxValue != null || x.DefaultValue != null || x.MinValue != null))
            {
                return true;
            }

            return alteration.MinValue != null || alteration.MaxValue != null || alteration.DefaultValue != null;
        }

        public override void Alter(FirmwareParameter parameter)
        {
            // Update the PODs with the new values.
            foreach (var element in parameter.Elements)
            {
                // Each value is parsed with the invariant culture, so "0.5" is read with a dot as
                // the decimal separator whatever the system locale is. Text that cannot be parsed
                // throws a FormatException.
                if (Alteration.MinValue != null)
                {
                    element.Min = double.Parse(Alteration.MinValue, CultureInfo.InvariantCulture);
                }

                if (Alteration.MaxValue != null)
                {
                    element.Max = double.Parse(Alteration.MaxValue, CultureInfo.InvariantCulture);
                }

                if (Alteration.DefaultValue != null)
                {
                    element.Default = double.Parse(Alteration.DefaultValue, CultureInfo.InvariantCulture);
                }
            }

            if (Alteration.ElementIndices == null) return;

            // Ensure we only update indices we can legitimately change.
            foreach (var index in Alteration.ElementIndices)
            {
                var idx = int.Parse(index.ElementIndex, CultureInfo.InvariantCulture);

                // Indices at or past the element count are skipped silently. With three elements,
                // index 2 is updated while index 3 is ignored.
                if (idx < parameter.Elements.Count)
                {
                    var element = parameter.Elements[idx];

                    if (index.MinValue != null)
                    {
                        element.Min = double.Parse(index.MinValue, CultureInfo.InvariantCulture);
                    }

                    if (index.MaxValue != null)
                    {
                        element.Max = double.Parse(index.MaxValue, CultureInfo.InvariantCulture);
                    }

                    if (index.DefaultValue != null)
                    {
                        element.Default = double.Parse(index.DefaultValue, CultureInfo.InvariantCulture);
                    }
                }
            }
        }
    }
}
