/*
 * Changes a parameter's fractional bit count from one given value to another, and applies only
 * when the alteration supplies both values.
 */
using System.Globalization;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class UpdateFractionalBitsRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration)
        {
            return alteration.InputFractionalBitsValue != null && alteration.ResultFractionalBitsValue != null;
        }

        public override void Alter(FirmwareParameter parameter)
        {
            var inputFractionalBits = byte.Parse(Alteration.InputFractionalBitsValue, CultureInfo.InvariantCulture);
            var resultFractionalBits = byte.Parse(Alteration.ResultFractionalBitsValue, CultureInfo.InvariantCulture);

            // Only an exact match is rewritten. With input 15 and result 16, a parameter with 15
            // fractional bits gets 16, while one with 14 keeps 14. Values outside 0 to 255 fail
            // byte.Parse.
            if (parameter.FractionalBits == inputFractionalBits)
            {
                parameter.FractionalBits = resultFractionalBits;
            }
        }
    }
}
