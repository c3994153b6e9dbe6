/*
 * Creates fitting conditions as a single shared instance. Each public create method except the
 * binaural one first checks the fitting type against the types it allows. It then builds a live,
 * cloud, saved-session or binaural condition. Live and remote conditions start a new live fitting
 * scenario on an audiogram composer and, unless told to skip, check for audiogram conflicts. Each
 * condition gets its own composer, except between BeginSingleAudiogramComposerTransaction and
 * disposal of its result, when all conditions share one.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Linq;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public class FittingConditionFactory : IFittingConditionFactory
    {
        /// <summary>
        /// While true, GetAudiogramComposer hands out _singleComposer, creating it on the first
        /// request.
        /// </summary>
        private bool _isInSingleAudiogramComposerTransaction = false;
        private IAudiogramComposer _singleComposer = null;

        /// <summary>
        /// Lazy builds the instance on first access to Instance, and the private constructor leaves
        /// that as the only way to get one.
        /// </summary>
        private static readonly Lazy<IFittingConditionFactory> _instance = new Lazy<IFittingConditionFactory>(() => new FittingConditionFactory());

        public static IFittingConditionFactory Instance
        {
           get { return _instance.Value; }
        }

        private FittingConditionFactory()
        {
        }

        public IFittingCondition CreateNewLiveFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side, string otherSideSerialNumber, Controllers.SessionSaveModel initialSessionSaveModel, bool skipAudiogramConflict = false)
        {
            VerifyFittingType(fittingType, FittingType.NewLive);
            return CreateLiveFittingCondition(fittingType, marketedHearingAidController, side, otherSideSerialNumber, initialSessionSaveModel, skipAudiogramConflict: skipAudiogramConflict);
        }

        public IFittingCondition CreateUpdateFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side)
        {
            VerifyFittingType(fittingType, FittingType.UpdateFitting, FittingType.TwoPartEasyTuneUpdate);
            // Both allowed types are built as UpdateFitting, with no other-side serial number and
            // no initial save model, and the conflict check is skipped.
            return CreateLiveFittingCondition(FittingType.UpdateFitting, marketedHearingAidController, side, null, null, skipAudiogramConflict: true);
        }

        public IFittingCondition CreateWithSavedSessionFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side, string otherSideSerialNumber, ISavedSessionHearingAidData savedSessionHearingAid)
        {
            VerifyFittingType(fittingType, FittingType.SessionConnect, FittingType.SwapFit);

            // Null saved-session data throws before any composer is created.
            savedSessionHearingAid.ThrowIfNull(nameof(savedSessionHearingAid));

            MonauralFittingCondition fittingCondition = null;

            switch (fittingType)
            {
                case FittingType.SessionConnect:
                    fittingCondition = SessionConnectFittingCondition.CreateNewSessionConnectFittingCondition(GetAudiogramComposer(), savedSessionHearingAid.MarketedHearingAidController, marketedHearingAidController, side, otherSideSerialNumber);
                    break;
                case FittingType.SwapFit:
                    fittingCondition = new SwapFitFittingCondition(marketedHearingAidController, side, otherSideSerialNumber, GetAudiogramComposer(), savedSessionHearingAid);
                    break;
            }

            if (fittingCondition != null)
            {
                // Checked for the given side with no resolution to apply.
                fittingCondition.CheckForAudiogramConflict(side, null);
            }
            return fittingCondition;
        }

        public IFittingCondition CreateBinauralFittingCondition(IFittingCondition rightCondition, IFittingCondition leftCondition)
        {
            // The as casts give null for a condition that is not monaural, leaving that side
            // empty. The binaural constructor then takes its shared composer from the other side.
            return new BinauralFittingCondition(rightCondition as MonauralFittingCondition, leftCondition as MonauralFittingCondition);
        }

        public IFittingCondition CreateRemoteFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side, Controllers.SessionSaveModel initialSessionSaveModel)
        {
            VerifyFittingType(fittingType, FittingType.Remote);
            // The delegate replaces the default NewLiveFittingCondition with a cloud condition
            // built on the composer the scenario was started on. The conflict check still runs.
            return CreateLiveFittingCondition(fittingType, marketedHearingAidController, side, null, initialSessionSaveModel, composer => new CloudInstrumentFittingCondition(marketedHearingAidController, side, composer, AppController.Instance.CloudServiceManager, initialSessionSaveModel));
        }

        private IFittingCondition CreateLiveFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side, string otherSideSerialNumber, Controllers.SessionSaveModel initialSessionSaveModel, Func<IAudiogramComposer, NewLiveFittingCondition> getFittingCondition = null, bool skipAudiogramConflict = false)
        {
            var composer = GetAudiogramComposer();
            try
            {
                // The scenario is started on the composer before the condition that uses it is
                // built.
                composer.StartNewLiveFittingScenario(side, marketedHearingAidController.HearingAidController.VirtualHearingAid);

                var condition = getFittingCondition?.Invoke(composer) ?? new NewLiveFittingCondition(marketedHearingAidController, side, otherSideSerialNumber, composer, initialSessionSaveModel);

                if (skipAudiogramConflict == false)
                {
                    condition.CheckForAudiogramConflict(side, null);
                }

                return condition;
            }
            catch (CancelException)
            {
                // A CancelException from the scenario start, the condition creation or the
                // conflict check becomes a StartFittingCancelException carrying the side. Other
                // exceptions pass through unchanged.
                throw new Framework.Communications.Exceptions.StartFittingCancelException { Side = side };
            }
        }

        private IAudiogramComposer GetAudiogramComposer()
        {
            if (_isInSingleAudiogramComposerTransaction)
            {
                // Created only on first request, so a transaction that builds no condition never
                // creates a composer.
                if (_singleComposer == null) _singleComposer = new FittingAudiogramComposer();
                return _singleComposer;
            }

            return new FittingAudiogramComposer();
        }

        public System.IDisposable BeginSingleAudiogramComposerTransaction()
        {
            // The flag is a plain bool, not a count. Disposing any transaction's result ends
            // sharing and drops the shared composer, even if another transaction began after it.
            _isInSingleAudiogramComposerTransaction = true;
            return new PRINOZO.Common.ComponentFramework.DisposableTransaction(
                ()=>
                {
                    _isInSingleAudiogramComposerTransaction = false;
                    _singleComposer = null;
                });
        }

        private static void VerifyFittingType(FittingType fittingType, params FittingType[] expectedFittingTypes)
        {
            // Example: calling CreateUpdateFittingCondition with FittingType.NewLive throws an
            // InvalidOperationException naming NewLive.
            if (!expectedFittingTypes.Contains(fittingType))
            {
                var message = $"This fitting condition cannot be created for a {nameof(FittingType)} of {fittingType}.";
                throw new InvalidOperationException(message);
            }
        }
    }
}
