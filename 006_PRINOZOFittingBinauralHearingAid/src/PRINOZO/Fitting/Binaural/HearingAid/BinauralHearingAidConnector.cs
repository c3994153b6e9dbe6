/*
 * Wires and unwires the binaural links between the left and right hearing aid of a pair, given
 * either as virtual hearing aids or as hearing aid controllers. Connecting gathers each side's
 * components, treats the right side's as master and the left side's as slave, and hands both sets
 * to BinauralDependencyResolver. Disconnecting hands each side's components alone to
 * DependencyResolver.ResolveToNull for NeedsBinauralDependencyAttribute. For controllers, a
 * live-only mode limits the components to the controller's fitting services. Sides are checked
 * against each aid's fitting configuration where one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.Fitting.Binaural.HearingAid
{
    public static class BinauralHearingAidConnector
    {
        /// <summary>
        /// Connect all the VHAs to each other via known binaural connections.
        /// </summary>
        public static void ConnectAllBinauralReferences(IVirtualHearingAid leftVha, IVirtualHearingAid rightVha)
        {
            // Null checks run before side validation, so a missing argument fails in ThrowIfNull,
            // with its parameter name passed, before ValidateSide touches it. The right aid is
            // checked before the left.
            rightVha.ThrowIfNull("rightVha");
            leftVha.ThrowIfNull("leftVha");
            ValidateSide(rightVha, HearingAidSide.Right);
            ValidateSide(leftVha, HearingAidSide.Left);
            // The right aid is always the master and the left the slave, whatever order the
            // parameters take. The third argument to Resolve is passed as null.
            var masterComponents = EnumerateComponents(rightVha);
            var slaveComponents = EnumerateComponents(leftVha);
            BinauralDependencyResolver.Resolve(masterComponents, slaveComponents, null);
        }

        /// <summary>
        /// Connect all the HACs to each other via known binaural connections.
        /// </summary>
        public static void ConnectAllBinauralReferences(IHearingAidController leftHearingAidController, IHearingAidController rightHearingAidController)
        {
            rightHearingAidController.ThrowIfNull("rightHearingAidController");
            leftHearingAidController.ThrowIfNull("leftHearingAidController");
            ValidateSide(rightHearingAidController, HearingAidSide.Right);
            ValidateSide(leftHearingAidController, HearingAidSide.Left);

            //early out if the VHAs haven't been initialized yet
            if (rightHearingAidController.VirtualHearingAid == null || leftHearingAidController.VirtualHearingAid == null)
            {
                return; 
            }

            // With liveOnly false, each side contributes its virtual hearing aid's components plus
            // the controller's fitting services.
            var masterComponents = EnumerateComponents(rightHearingAidController, false);
            var slaveComponents = EnumerateComponents(leftHearingAidController, false);
            BinauralDependencyResolver.Resolve(masterComponents, slaveComponents, null);
        }

        /// <summary>
        /// Disconnect all the VHAs from each other to remove known binaural connections.
        /// </summary>
        public static void DisconnectAllBinauralReferences(IVirtualHearingAid leftVha, IVirtualHearingAid rightVha)
        {
            // Only a non-null identical pair is rejected. A null on either side is allowed and
            // simply skipped by DisconnectOneSide, so passing two nulls does nothing.
            if (leftVha != null && leftVha == rightVha)
                throw new ArgumentException("The left and right virtual hearing aids must be different instances.");

            DisconnectOneSide(leftVha);
            DisconnectOneSide(rightVha);
        }

        /// <summary>
        /// Disconnect all the HACs from each other to remove known binaural connections.
        /// </summary>
        public static void DisconnectAllBinauralReferences(IHearingAidController leftHearingAidController, IHearingAidController rightHearingAidController)
        {
            if (leftHearingAidController != null && leftHearingAidController == rightHearingAidController)
                throw new ArgumentException("The left and right hearing aid controllers must be different instances.");

            DisconnectOneSide(leftHearingAidController, false);
            DisconnectOneSide(rightHearingAidController, false);
        }

        /// <summary>
        /// Disconnect only the VHAs from each other that are known to be used by or written to by the fitting.
        /// </summary>
        public static void DisconnectLiveConnectedBinauralReferences(IHearingAidController leftHearingAidController, IHearingAidController rightHearingAidController)
        {
            if (leftHearingAidController != null && leftHearingAidController == rightHearingAidController)
                throw new ArgumentException("The left and right hearing aid controllers must be different instances.");

            // Live-only disconnect unlinks just the controllers' IFittingService components and
            // leaves the virtual hearing aids' features connected.
            DisconnectOneSide(leftHearingAidController, true);
            DisconnectOneSide(rightHearingAidController, true);
        }

        private static void DisconnectOneSide(IVirtualHearingAid vha)
        {
            if (vha == null)
                return;
            var allComponents = EnumerateComponents(vha);
            DependencyResolver.ResolveToNull<NeedsBinauralDependencyAttribute>(allComponents);
        }

        private static void DisconnectOneSide(IHearingAidController hearingAidController, bool liveOnly)
        {
            // The guard also applies in live-only mode, so a controller whose virtual hearing aid
            // is not yet built is skipped even though only its fitting services would be touched.
            if (hearingAidController?.VirtualHearingAid == null)
                return;
            var allComponents = EnumerateComponents(hearingAidController, liveOnly);
            DependencyResolver.ResolveToNull<NeedsBinauralDependencyAttribute>(allComponents);
        }

        private static IEnumerable<object> EnumerateComponents(IVirtualHearingAid vha)
        {
            // Collects features, virtual fitting services, mirror-change suppressors and finally
            // the hearing aid configuration object. Concat removes no duplicates, so a component
            // matching more than one of these types appears more than once. The configuration is
            // appended even if it is null.
            return ((IComponentContainer)vha).GetComponentsOfType<IFeature>().AsEnumerable<object>()
                .Concat(((IComponentContainer)vha).GetComponentsOfType<IVirtualFittingService>())
                .Concat(((IComponentContainer)vha).GetComponentsOfType<IMirrorChangesSuppressor>())
                .Concat(new object[] { vha.HearingAidConfiguration });
        }

        private static IEnumerable<object> EnumerateComponents(IHearingAidController hearingAidController, bool liveOnly)
        {
            if (liveOnly)
                return EnumerateLiveConnnectedComponents(hearingAidController);
            // The full set is the virtual hearing aid's components followed by the controller's
            // fitting services. This dereferences VirtualHearingAid, which every caller checks for
            // null first.
            return EnumerateComponents(hearingAidController.VirtualHearingAid)
                .Concat(EnumerateLiveConnnectedComponents(hearingAidController));
        }

        private static IEnumerable<object> EnumerateLiveConnnectedComponents(IHearingAidController hearingAidController)
        {
            return ((IComponentContainer)hearingAidController).GetComponentsOfType<IFittingService>();
        }

        /// <summary>
        /// Throw an exception if the hearing aid is for the wrong side, but only 
        /// if in vivo mode is being used.
        /// </summary>
        private static void ValidateSide(IComponentContainer vhaOrHac, HearingAidSide expectedSide)
        {
            // Shared by the VHA and controller overloads. Example: passing the left aid as
            // rightVha, with its configuration's Side.Position equal to Left, throws
            // InvalidOperationException naming Right as expected and Left as found.
            var config = vhaOrHac.GetComponent<IFittingConfigurationFeature>();
            if (config == null)
                return; //presumably Pull mode
            var actualSide = config.Side.Position;
            if (actualSide != expectedSide)
            {
                throw new InvalidOperationException(
                    "Expected virtual hearing aid or hearing aid controller's fitting configuration side to be " + (string)expectedSide
                    + ", but was " + (string)actualSide + ".");
            }
        }
    }
}
