/*
 * Central hub for a fitting covering both ears. It exposes the bound instrument pair, the managers
 * for AutoFit, firmware, feedback canceller, real time, in-situ audiograms and more, the binaural
 * fitting settings, and events for audiogram, instrument and transaction changes. BindToInstrument
 * attaches a side to its controller, virtual hearing aid and saved AutoFit session data. Audiogram
 * getters and setters work per Side, and binaural transactions are returned as IDisposable, so
 * they can scope a using block.
 */
using System;
using System.Threading.Tasks;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Application.FittingLogicCore.Managers.DataInjection;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using PRINOZO.App.HearingAid;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore.AutoFit;

namespace ProFit.Application.FittingLogicCore
{
	public interface IFittingDataManager
	{
		SessionNotes.AdjustmentEngine AdjustmentEngine { get; }

		IAudiogramComposer AudiogramComposer { get; }
		AudioStreamingDemoManager AudioStreamingDemoManager { get; }

		/// <summary>
		/// Manager to handle injecting results of a successful AutoFit operation to current fitting
		/// </summary>
		BinauralDataInjectionManager<Managers.DataInjection.AutoFit.MonauralAutoFitIntermediaryData> AutoFitDataInjectionManager { get; }
		/// <summary>
		/// Runs AutoFit, while the injection manager above carries its results into the fitting.
		/// </summary>
		AutoFitManager AutoFitManager { get; }

		/// <summary>
		/// Takes no side argument, so one value serves the whole fitting.
		/// </summary>
		int BinauralCorrection { get; set; }
		BinauralReceiverChangeManager BinauralReceiverChangeManager { get; }
		ICommunicationsServiceProvider CommServices { get; }
		/// <summary>
		/// Settable coupler and, below, input stimulus and level unit are fitting-wide and not per
		/// side.
		/// </summary>
		CouplerMode Coupler { get; set; }

		/// <summary>
		/// The FBC management feature for FC2
		/// </summary>
		FeedbackCancellerInitializationManager FBCInitializationManager { get; }

		/// <summary>
		/// The firmware update manager that handles auto firmware updating
		/// </summary>
		FirmwareUpdateManager FirmwareUpdateManager { get; }
		GenerateToneSequenceManager GenerateToneSequenceManager { get; }
		InputStimulusType InputStimulus { get; set; }
		InSituAudiogramManager InSituAudiogramManager { get; }
		InstrumentAlertWatch InstrumentAlertWatch { get; }
		InstrumentHALockCodeWatch InstrumentHALockCodeWatch { get; }

		/// <summary>
		/// Reference-only pair of instruments currently bound to the fitting
		/// </summary>
		IReadOnlyPair<IFittingInstrument> Instruments { get; }

		LevelUnit LevelUnit { get; set; }

		/// <summary>
		/// Gets the primary in situ audiogram.
		/// </summary>
		/// <value>The primary in situ audiogram.</value>
		FittingAudiogram PrimaryInSituAudiogram { get; }

		RealTimeCaptureManager RealTimeCaptureManager { get; }
		IRealTimeManager RealTimeManager { get; }
		SelfDiagnosisManager SelfDiagnosisManager { get; }

		/// <summary>
		/// This is not a changeable value
		/// </summary>
		FittingSide SupportedSide { get; }

		SwapFitManager SwapFitManager { get; }
		UserControlDemoManager UserControlDemoManager { get; }
		VoiceIndicatorsDownloadManager VoiceIndicatorsDownloadManager { get; }

		event EventHandler AudiogramChanged;

		event EventHandler BackgroundInSituAudiogramChanged;

		event EventHandler<BinauralFittingDataChangedEventArgs> BinauralFittingDataChanged;

		event EventHandler BinauralInstrumentChanged;
		event EventHandler BinauralTransactionsCompleted;
		event EventHandler<DefaultInputStimulusChangedEventArgs> DefaultInputStimulusChanged;

		/// <summary>
		/// InstrumentChanging and InstrumentChanged carry SideEventArgs, so handlers learn which
		/// ear's instrument is involved.
		/// </summary>
		event EventHandler<SideEventArgs> InstrumentChanged;
		event EventHandler<SideEventArgs> InstrumentChanging;
		event EventHandler ReceiverChangeCompleted;

		IAudiogram AudiogramForSide(Side side);

		/// <summary>
		/// Binds one side. The nullable ricCableSize may be absent, otherSideSerialNumber names the
		/// opposite ear's device, isSwapFit flags a swap fit, and autoFitPersistenceDTO carries
		/// that side's stored AutoFit session data.
		/// </summary>
		void BindToInstrument(Side side, IMarketedHearingAidController mhac, IVirtualHearingAid vha, FittingInstrumentSource source,
			bool wasOriginallyLive, IAudiogramComposer audiogramComposer, bool isSwapFit,
			FirmwareVersion firmwareVersion, int? ricCableSize, string otherSideSerialNumber, MonauralAutoFitOperationSessionData autoFitPersistenceDTO);

		/// <summary>
		/// Model input is supplied through a delegate, so it is produced when the implementation
		/// calls it. T picks the kind of model spectrum set.
		/// </summary>
		AutoCenterStrategyBase CalculateAutoCenter<T>(Func<PRINOZO.Common.EAModel.MecoModelInputSource> getModelInput)
			 where T : IModelSpectrums;

		/// <summary>
		/// Overload taking soft and loud targets and model curves for both ears directly, instead
		/// of a model input source.
		/// </summary>
		AutoCenterStrategyBase CalculateAutoCenter<T>(Spectrum leftSoftTarget, Spectrum leftLoudTarget, Spectrum rightSoftTarget, Spectrum rightLoudTarget, T leftCurves, T rightCurves)
			 where T : IModelSpectrums;

		/// <summary>
		/// Opens a transaction covering both sides. It is returned as IDisposable so callers scope
		/// it with using, and the overload below attaches a context.
		/// </summary>
		IDisposable CreateBinauralEventTransaction();

		IDisposable CreateBinauralEventTransaction(IEventTransactionContext context);

		/// <summary>
		/// Registers an action as a transaction hook, and the registered type defaults to
		/// FittingDataChangedSupression.
		/// </summary>
		EventTransactionHook CreateTransactionHook(Action hookAction, TransactionType registeredType = TransactionType.FittingDataChangedSupression);

		/// <summary>
		/// Declared on the interface itself rather than inherited from IDisposable, so a using
		/// statement cannot take this type directly.
		/// </summary>
		void Dispose();

		/// <summary>
		/// The background audiogram is kept apart from the main audiogram returned by
		/// AudiogramForSide.
		/// </summary>
		IAudiogram GetBackgroundAudiogramForSide(Side side);
		int GetCurrentPresetIndex(Side side);
		bool GetIsAudiogramInSitu(Side side);
		AudiogramMode GetMainAudiogramMode(Side side);
		/// <summary>
		/// normalized defaults to false.
		/// </summary>
		string GetWinningTranslatedSynonym(Synonyms synonym, bool normalized = false);
		bool IsAudiogramValid(Side side);
		/// <summary>
		/// Restores a side's starting state from the original virtual hearing aid passed in.
		/// </summary>
		void RestoreInitialInstrumentState(Side side, IVirtualHearingAid originalVHA);
		void SetBackgroundInSituAudiogram(Side side, IAudiogram audiogram);
		/// <summary>
		/// The preset index is read synchronously but set asynchronously.
		/// </summary>
		Task SetCurrentPresetIndexAsync(Side side, int presetIndex);

		/// <summary>
		/// Argument order differs from IAudiogramComposer.SetMainAudiogram: here the audiogram
		/// comes before the side, and isExternalChange is added.
		/// </summary>
		void SetMainAudiogram(IAudiogram audiogram, Side side, AudiogramMode mainAudiogramMode, bool isExternalChange);
		void SetMainAudiogramMode(Side side, AudiogramMode mainAudiogramMode);
		void TrackFBCStatus();
		void TrackFeedbackAlert(bool haveFeedback);
		/// <summary>
		/// TrackFittingSessionStart and End share a session type and fitting Guid, and End also
		/// records session notes.
		/// </summary>
		void TrackFittingSessionEnd(FittingSessionType fittingSessionType, Guid fittingId, string sessionNotes);
		void TrackFittingSessionStart(FittingSessionType fittingSessionType, Guid fittingId);
		/// <summary>
		/// This one takes a Side, while the variant below takes a FittingSide and also best fits.
		/// </summary>
		void UsePrimaryInSituAudiogramInFitting(Side side);
		void UsePrimaryInSituAudiogramInFittingAndBestFit(FittingSide side);
	}
}
