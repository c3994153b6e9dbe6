/*
 * Carries a fitting formula string, its string key and a default flag as settable properties
 * tagged as implicitly used.
 */
using PRINOZO.Common.DataAccess;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class FittingFormulaDataResult
    {
        [UsedImplicitly]
        public string FittingFormula { get; set; }

        [UsedImplicitly]
        public string StringKey { get; set; }

        [UsedImplicitly]
        public bool IsDefault { get; set; }
    }
}
