using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators
{
    /// <summary>
    /// A translator that accounts for the MPO boost kneepoint threshold values inside of
    /// the MecoOclPlusThresholdKneepointTranslator class.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Framework.ValueTranslators.IValueTranslator{System.Collections.Generic.IReadOnlyList{System.Double}, System.Collections.Generic.IReadOnlyList{System.Double}}" />
    public interface IMpoBoostThresholdTranslator : IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>>
    {
        /// <summary>
        /// Sets the is mpo boost enabled adjustment.
        /// </summary>
        /// <param name="isMpoBoostEnabled">The is mpo boost enabled adjustment.</param>
        void SetIsMpoBoostEnabledAdjustment(IAdjustment<bool> isMpoBoostEnabled);
    }
}
