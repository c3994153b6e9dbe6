/*
 * Base class for a fitting condition that covers one side. It holds that side's hearing aid
 * controller, the side, the other side's serial number and a fitting state serializer that is
 * created on first use. Subclasses supply firmware, auto-fit and cable data. Audiogram conflict
 * checks go to the shared audiogram composer, using this condition's side.
 */
using System.Diagnostics.CodeAnalysis;

using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.PatientInfo;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Communications;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public abstract class MonauralFittingCondition : FittingCondition
    {
        private IMarketedHearingAidController _mhac;
        /// <summary>
        /// Subclasses may assign a deserialized serializer here before Serializer is first read;
        /// otherwise Serializer creates an empty one.
        /// </summary>
        protected IFittingStateSerializer _Serializer;

        public abstract FirmwareVersion GetFirmwareVersion();

        public abstract ProFit.Application.FittingLogicCore.AutoFit.MonauralAutoFitOperationSessionData GetAutoFitOperationSessionData();
        public abstract int? GetRicCableSize();

        /// <summary>
        /// The side argument is ignored: the single controller this condition holds is returned for
        /// any side.
        /// </summary>
        public override IMarketedHearingAidController GetMarketedHearingAidController(Side side) => _mhac;

        /// <summary>
        /// Replaces the controller that GetMarketedHearingAidController returns for every side.
        /// </summary>
        public void SetMarketedHearingAidController(IMarketedHearingAidController newMhac)
        {
            if (newMhac != _mhac)
            {
                _mhac = newMhac;
            }
        }

        /// <summary>
        /// otherSideSerialNumber may be null; initialSessionSaveModel and the composer go to the
        /// base FittingCondition.
        /// </summary>
        protected MonauralFittingCondition([NotNull] IMarketedHearingAidController mhac, Side side, [MaybeNull] string otherSideSerialNumber, [NotNull] ProFit.Application.FittingLogicCore.IAudiogramComposer audiogramComposer, SessionSaveModel initialSessionSaveModel)
            : base(audiogramComposer, initialSessionSaveModel)
        {
            _mhac = mhac.ThrowIfNull(nameof(mhac));
            Side = side;
            OtherSideSerialNumber = otherSideSerialNumber;
        }

        public Side Side { get; }

        /// <summary>Gets the _Serializer, and instantiates _Serializer first if it is NULL.
        /// It doesn't hurt to have a _Serializer as long as we don't call GetData on the _Serializer.
        /// GetData will build the audiogram from the MHAC and the restore audiogram which could throw exceptions</summary>
        protected IFittingStateSerializer Serializer
        {
            get
            {
                if (_Serializer is null)
                {
                    _Serializer = new FittingStateSerializer();
                }
                return _Serializer;
            }
        }

        /// <summary>
        /// Get the FittingStateSerializer of this condition.
        /// </summary>
        /// <returns>FittingStateSerializer.</returns>
        public override IFittingStateSerializer GetFittingStateSerializer(Side side)
        {
            // Like the controller getter, this ignores the side and returns the same lazily
            // created serializer.
            return Serializer;
        }

        public override void CheckForAudiogramConflict(AudiogramConflictResolution? resolutionToApply)
        {
            // Always checks this condition's own Side, whatever side a caller has in mind.
            AudiogramComposer.CheckForAudiogramConflict(Side, resolutionToApply);
        }

        public string OtherSideSerialNumber { get; protected set; }
    }
}
