/*
 * Folds a parameter's sign bits into its integer bits when the alteration says so, keeping the
 * total bit count the same.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class TreatSignBitAsIntegerRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.TreatSignBitAsInteger != null;

        public override void Alter(FirmwareParameter parameter)
        {
            // For example, SignBits 1 and IntegerBits 3 become SignBits 0 and IntegerBits 4. A
            // value of "false", or zero sign bits, leaves the parameter as it is.
            if (bool.Parse(Alteration.TreatSignBitAsInteger) && parameter.SignBits > 0)
            {
                parameter.IntegerBits += parameter.SignBits;
                parameter.SignBits = 0;
            }
        }
    }
}
