using System.Globalization;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    /// <summary>
    /// Changes masks only on parameters with the exact configured element count.
    /// </summary>
    public class UpdateMaskOnElementCountRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration)
        {
            return alteration.InputMaskValue != null && alteration.ElementCount != null && alteration.ResultMaskValue != null;
        }

        public override void Alter(FirmwareParameter parameter)
        {
            // Get the target element count
            var elementCount = int.Parse(Alteration.ElementCount, CultureInfo.InvariantCulture);

            // Get the input mask we are targeting
            var inputMask = uint.Parse(Alteration.InputMaskValue, CultureInfo.InvariantCulture);

            // Get whether we should alter all element masks
            var modifyAllElementMasks = Alteration.UpdateAllElementMasks != null && bool.Parse(Alteration.UpdateAllElementMasks);

            // Check if this parameter has equal this element count
            if (parameter.Elements.Count == elementCount)
            {
                // In this mode every element whose mask equals the input mask is rewritten.
                if (modifyAllElementMasks)
                {
                    // We will need to set each element's mask to the new value if the mask matches the input mask
                    var resultMask = uint.Parse(Alteration.ResultMaskValue, CultureInfo.InvariantCulture);

                    foreach (var parameterElement in parameter.Elements.Where(parameterElement => parameterElement.Mask == inputMask))
                    {
                        parameterElement.Mask = resultMask;
                    }
                }
                else
                {
                    // Otherwise we just need to update the first element's mask
                    if (parameter.Elements[0].Mask == inputMask)
                    {
                        parameter.Elements[0].Mask = uint.Parse(Alteration.ResultMaskValue, CultureInfo.InvariantCulture);
                    }
                }
            }
        }
    }
}
