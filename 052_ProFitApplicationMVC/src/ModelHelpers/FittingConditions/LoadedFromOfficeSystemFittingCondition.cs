using System;
using System.Diagnostics.CodeAnalysis;

using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;

using ProFitStringEnums;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    /// <summary>
    /// Fitting condition for one ear whose state is restored from a saved office record rather than
    /// read from a connected or simulated device.
    /// </summary>
    public class LoadedFromOfficeSystemFittingCondition : MonauralFittingCondition
    {
        /// <summary>
        /// Builds the two-ear condition from an office session; a side with no saved fitting gets a
        /// null condition, and both sides share one audiogram composer.
        /// </summary>
        public static BinauralFittingCondition CreateLoadedFromOfficeSystemBinauralFittingCondition([NotNull] IOfficeSystemFittingSession session)
        {
            FittingAudiogramComposer composer = new FittingAudiogramComposer();
            BasicLogManager.GetLogger(typeof(LoadedFromOfficeSystemFittingCondition)).Info("Start New Fitting. Fitting Type: Retrieved", null);

            BinauralFittingCondition result = new BinauralFittingCondition(
            session.Fittings.Right == null ? null : new LoadedFromOfficeSystemFittingCondition(session, Side.Right, composer),
                session.Fittings.Left == null  ? null : new LoadedFromOfficeSystemFittingCondition(session, Side.Left, composer))
            {
                FittingType = FittingType.Retrieved
            };

            return result;
        }

        /// <summary>
        /// The base receives the controller deserialized from this side's office fitting, so the
        /// session must hold a fitting for the side passed in.
        /// </summary>
        public LoadedFromOfficeSystemFittingCondition([NotNull] IOfficeSystemFittingSession session, Side side, IAudiogramComposer audiogramComposer)
            : base(CreateMarketedHearingAidController(session.Fittings[side]), side, null, audiogramComposer, null)
        {
            // Assigned straight after the base call so that Serializer returns the office
            // fitting's serializer instead of creating an empty FittingStateSerializer.
            _Serializer = (IFittingStateSerializer)session.Fittings[side].Data;

            // Make sure the PT type is backwards compatible
            // Since this session is opening from Office System and both sides of the Office System session are not being fit, the other side must be either
            // a receiver in the ear receiver or in the canal receiver
            IOfficeSystemHearingAid otherHearingAid = session.HearingAidsNotFit[NGConvertUtils.OtherSide(side)];

            // If the other side hasn't been fit and is explicitly saved, the other side will an instrument -- only set the serial number when we know we have an ID
            if (otherHearingAid != null && otherHearingAid.SubType == OfficeSystemHearingAidSubType.Id)
            {
                // Set only when the unfit other-side aid is saved with the Id subtype; otherwise
                // it keeps the null the base constructor gave it.
                OtherSideSerialNumber = otherHearingAid.SerialNumber;
            }
                
            // Starts the composer from the audiogram and mode stored in the session, not from
            // thresholds on the device.
            AudiogramComposer.StartLoadedFromOfficeSystemFittingScenario(Side, GetMarketedHearingAidController(Side).HearingAidController.VirtualHearingAid,
                Serializer.DeserializedAudiogram, Serializer.DeserializedAudiogramMode);

            // The PediatricGroup is loaded with the audiogram when fit with a thumbprint, however, when the session comes from the office system, we need the Peds Group
            // to come from the session
            PushOfficeSystemPediatricGroupIntoHearingAid(_Serializer.DeserializedMHAC.HearingAidController.VirtualHearingAid);

            // Assigned last, so Session is still null while the steps above run.
            Session = session;
        }

        /// <summary>
        /// If the view already exists, the call to SetDefaultView during OpenSession will not prompt the user, true will just allow
        /// the view to be switched.
        /// </summary>
        public override bool IsAudiometerAllowedAsDefaultView => true;

        /// <summary>
        /// Static because the result has to be ready before the base constructor runs, when
        /// instance fields are not yet set.
        /// </summary>
        private static IMarketedHearingAidController CreateMarketedHearingAidController(IOfficeSystemFitting fitting)
        {
            return ((IFittingStateSerializer)fitting.Data).DeserializedMHAC;
        }

        /// <summary>
        /// Does nothing when the hearing aid is null or has no patient information feature.
        /// </summary>
        private void PushOfficeSystemPediatricGroupIntoHearingAid(IVirtualHearingAid virtualHearingAid)
        {
            IPatientInformationFeature patientInformation = virtualHearingAid?.GetComponent<IPatientInformationFeature>();
            if (patientInformation != null)
            {
                patientInformation.PatientAgeGroup = BirthDateManager.OfficeSystemPediatricGroup;
            }
        }
        
        public override FittingInstrumentSource GetContextInitializeInstrumentSource(Side side) => FittingInstrumentSource.OfficeSystem;

        /// <summary>
        /// Uses what was saved with the session; false when no serializer is present.
        /// </summary>
        public override bool WasSideOriginallyLive(Side side) => _Serializer?.DeserializedWasSideOriginallyLive ?? false;

        public override ProFit.Application.FittingLogicCore.RealTime.RealTimeCaptureCollection GetCapturedRealTimeData(Side side) => _Serializer?.DeserializedCapturedRealTimeData;

        public override FirmwareVersion GetFirmwareVersion() => _Serializer?.DeserializedFirmwareVersion;

        public override int? GetRicCableSize() => _Serializer?.DeserializedRicCableSize;

        public override ProFit.Application.FittingLogicCore.AutoFit.MonauralAutoFitOperationSessionData GetAutoFitOperationSessionData() => _Serializer?.DeserializedAutoFitOperationSessionData;

        public string FittingComments => _Serializer?.DeserializedFittingComments;

        /// <summary>
        /// Guid.Empty means no serializer is present.
        /// </summary>
        public Guid FittingId => _Serializer?.DeserializedFittingId ?? Guid.Empty;

        /// <summary>
        /// Either image can be null, independently of the other.
        /// </summary>
        public (byte[] AutoREM, byte[] Legend) AutoREMImages => (_Serializer?.DeserializedAutoRealEarGraphImage, _Serializer?.DeserializedAutoRealEarLegendImage);

        public IOfficeSystemFittingSession Session { get; private set; }
    }
}
