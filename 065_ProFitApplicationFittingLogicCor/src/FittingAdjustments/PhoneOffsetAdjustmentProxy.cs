/*
 * Wraps a phone-related environment-name adjustment through the base proxy and adds a fixed side
 * and parent environment, both taken from the constructor.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// Fitting Adjustment Proxy for Phone compensation adjustments
    /// </summary>
    public class PhoneOffsetAdjustmentProxy : FittingAdjustmentProxy<EnvironmentName>, IPhoneSuppportAdjustment
    {
        private readonly FittingSide _side;

        public PhoneOffsetAdjustmentProxy(
            IAdjustment<EnvironmentName> adjustment,
            EnvironmentName parentId,
            FittingSide side)
            : base(adjustment)
        {
            _side = side;
            ParentEnvironment = parentId;
        }

        public EnvironmentName ParentEnvironment { get; private set; }

        /// <summary>
        /// Ignores envName, so every environment reports the side given to the constructor.
        /// </summary>
        public FittingSide GetApplicableSide(EnvironmentName envName)
        {
            return _side;
        }

        /// <summary>
        /// No environment is ever reported as streaming.
        /// </summary>
        public bool GetIsStreaming(EnvironmentName envName)
        {
            return false;
        }

        /// <summary>
        /// Returns null whatever child name, other-side adjustment or streaming flag is passed.
        /// </summary>
        public EnvironmentName GetOtherSideAssociatedParentEnvironmentNameFromChild(EnvironmentName childEnvName, IAdjustment<EnvironmentName> otherSideParent, bool isStreaming)
        {
           return null;
        }
    }
}
