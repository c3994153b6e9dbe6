/*
 * Represents one ear's fitting instrument. It exposes the audiogram, targets, presets, model
 * curves, per-side managers, the best fitter and communications, with events for fitting data,
 * connection, preset, controller and transaction changes. BindToInstrument attaches it to a
 * marketed controller and virtual hearing aid, GetOtherSideInstrument reaches the opposite ear,
 * and FittingDataManager points back to the hub shared by both sides.
 */
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProFit.Application.FittingLogicCore.Managers;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.App.HearingAid;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace ProFit.Application.FittingLogicCore
{
	public interface IFittingInstrument
	{
		AcousticOptionsSideManager AcousticOptionSideManager { get; }
		IAudiogram Audiogram { get; }
		AutoRealEarMeasurementDataManager AutoRealEarMeasurementDataManager { get; }
		IBestFitter BestFitter { get; }
		bool CanCommunicateWithLiveInstrument { get; }
		FittingInstrumentCloudInformation CloudInformation { get; set; }
		ICommunicationsServiceProvider CommServices { get; }
		CrosDeviceType CrosDeviceType { get; }

		/// <summary>
		/// Reading is synchronous but changing is asynchronous, and CurrentPresetChanged carries
		/// the int value in ValueChangedEventArgs.
		/// </summary>
		int CurrentPresetIndex { get; }

		Task SetCurrentPresetIndexAsync(int newCurrentPresetIndex);

		DataLogSideManager DataLogSideManager { get; }
		Dictionary<int, FittingInstrument.FeatureProxyPreset> FeatureProxyPresets { get; }
		FirmwareVersion FirmwareVersion { get; }
		/// <summary>
		/// Back-reference to the binaural manager, letting one side reach fitting-wide state and
		/// managers.
		/// </summary>
		IFittingDataManager FittingDataManager { get; }
		FittingPreset FittingPreset { get; }
		IMarketedHearingAidController MarketedHearingAidController { get; }
		MaxStableGainDataProvider MaxStableGainDataProvider { get; }
		IModelAndTargetParameters ModelAndTargetParameters { get; }

		MuteSideManager MuteSideManager { get; }
		ITinnitusSideManager TinnitusManager { get; }
		int ProductBandwidth { get; }
		ReceiverChangeSideManager ReceiverChangeSideManager { get; }
		SelfDiagnosisSideManager SelfDiagnosisSideManager { get; }
		IFittingInstrumentDetailsDisplayAdapter DetailsDisplayAdapter { get; }

		string SerialNumber { get; }
		string OtherSideSerialNumber { get; }

		Side Side { get; }
		ISideCommunicationsServiceProvider SideCommServices { get; }
		FittingInstrumentSource Source { get; }
		bool WasOriginallyLive { get; }

		bool SuppressPendingChangeAssertions { get; set; }

		ITarget Target { get; }

		bool UseDisplaySmoothing { get; set; }

		IVirtualHearingAid VirtualHearingAid { get; }

		event EventHandler FeatureStateChanged;

		event EventHandler<FittingDataChangedEventArgs> FittingDataChanged;

		event EventHandler<InstrumentConnectionStatusEventArgs> InstrumentConnectionStatusChanged;

		event EventHandler<LiveDisconnectedModeChangedEventArgs> LiveDisconnectedModeChanged;

		event EventHandler MarketedHearingAidControllerChanged;

		event EventHandler<ValueChangedEventArgs<int>> CurrentPresetChanged;

		event EventHandler TransactionsCompleted;

		event EventHandler UnbindComplete;

		/// <summary>
		/// Same binding as the manager's overload without the side, composer, swap flag or AutoFit
		/// data, since the instrument already exposes its Side.
		/// </summary>
		void BindToInstrument(
			 IMarketedHearingAidController mhac,
			 IVirtualHearingAid vha,
			 FittingInstrumentSource source,
			 bool wasOriginallyLive,
			 FirmwareVersion firmwareVersion,
			 int? ricCableSize,
			 string otherSideSerialNumber);

		/// <summary>
		/// The returned IDisposable scopes a transaction for this side only, and the overload below
		/// attaches a context.
		/// </summary>
		IDisposable CreateEventTransaction();

		IDisposable CreateEventTransaction(IEventTransactionContext context);

		/// <summary>
		/// Declared directly rather than inherited from IDisposable, so a using statement cannot
		/// take this type.
		/// </summary>
		void Dispose();

		/// <summary>
		/// These three raise change events on demand, for model and targets together, model curves
		/// only, or targets only.
		/// </summary>
		void ForceModelAndTargetsChangedEvent();

		void ForceModelCurvesChangedEvent();

		void ForceTargetsChangedEvent();

		/// <summary>
		/// Returns preset indices as a sequence: those that can be edited, or, below, those that
		/// may have feedback.
		/// </summary>
		IEnumerable<int> GetAllEditablePresets();

		IEnumerable<int> GetAllPresetsWithPotentialFeedback();

		/// <summary>
		/// T selects the spectrum set returned for the given input source, and forceRefresh
		/// defaults to false.
		/// </summary>
		T GetModelCurves<T>(MecoModelInputSource inputSource, bool forceRefresh = false) where T : IModelSpectrums;

		IFittingInstrument GetOtherSideInstrument();

		/// <summary>
		/// The GetTarget overloads work by preset, by model input with a formula override
		/// defaulting to null, by preset and formula, or by preset with every input level, coupler,
		/// unit and stimulus given explicitly.
		/// </summary>
		ITarget GetTarget(int presetIndex);

		ITarget GetTarget(MecoModelInputSource modelInputSource, FittingFormulaName fittingFormulaOverride = null);

		ITarget GetTarget(int presetIndex, FittingFormulaName fittingFormula);

		ITarget GetTarget(int presetIndex, int softInputLevel, int averageInputLevel, int loudInputLevel, int maxLevel, CouplerMode couplerMode, LevelUnit levelUnit,
			 InputStimulusType inputStimulusType);

		ITarget GetStreamingTarget();

		IBinauralFeatureCommandServices GetUsableFeatureCommandServices();

		IMecoControls GetMecoControls(MecoModelInputSource inputSource);
		/// <summary>
		/// Preset queries: whether a custom preset is loaded, and whether the current preset or a
		/// preset at an index is enabled.
		/// </summary>
		bool IsCustomPresetLoaded();
		bool IsCurrentPresetEnabled();
		bool IsPresetEnabled(int presetIndex);
		/// <summary>
		/// Same default hook type as the manager's CreateTransactionHook, but scoped to this
		/// instrument.
		/// </summary>
		EventTransactionHook CreateTransactionHook(Action hookAction, TransactionType registeredType = TransactionType.FittingDataChangedSupression);
	}
}
