using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid
{
    /// <summary>
    /// Represent a left/right hearing aid pair.
    /// </summary>
    public class BinauralHearingAidController : IBinauralHearingAidController
    {
        /// <summary>
        /// Create a binaural (left/right) HAC pair.  The passed HACs must each have their VirtualHearingAids constructed.
        /// </summary>
        public BinauralHearingAidController(IHearingAidController rightHearingAidController, IHearingAidController leftHearingAidController)
        {
            // Null is checked before the side is validated, and both happen before either property
            // is assigned, so a failed construction never leaves a half-set pair.
            rightHearingAidController.ThrowIfNull("rightHearingAidController");
            leftHearingAidController.ThrowIfNull("leftHearingAidController");

            // This repeats the connector's check for controllers. A controller with no fitting
            // configuration feature passes without being checked.
            ValidateSide(rightHearingAidController, HearingAidSide.Right);
            ValidateSide(leftHearingAidController, HearingAidSide.Left);

            RightHearingAidController = rightHearingAidController;
            LeftHearingAidController = leftHearingAidController;

            //connect the HACs to each other if possible
            if (RightHearingAidController.VirtualHearingAid == null || LeftHearingAidController.VirtualHearingAid == null)
                return; //early out if the VHAs haven't been initialized yet
            // The constructor takes right first, but the connector takes left first. The argument
            // order here is deliberately reversed.
            BinauralHearingAidConnector.ConnectAllBinauralReferences(LeftHearingAidController, RightHearingAidController);
        }

        private static void ValidateSide(IHearingAidController hac, HearingAidSide expectedSide)
        {
            var config = ((IComponentContainer)hac).GetComponent<IFittingConfigurationFeature>();
            if (config == null)
                return; //presumably Pull mode
            var actualSide = config.Side.Position;
            if (actualSide != expectedSide)
            {
                throw new InvalidOperationException(
                    "Expected hearing aid controller's fitting configuration side to be " + (string)expectedSide
                    + ", but was " + (string)actualSide + ".");
            }
        }

        /// <summary>
        /// Get the right hearing aid controller.
        /// </summary>
        public IHearingAidController RightHearingAidController { get; }

        /// <summary>
        /// Get the left hearing aid controller.
        /// </summary>
        public IHearingAidController LeftHearingAidController { get; }
    }
}
