/*
 * Declares the Speechmap contract: bool-returning requests set client data, check calibration and
 * equalization, compute targets, run and cancel tests, and fetch results or a screen capture,
 * while data comes back through typed events. The remaining interfaces describe the option tree
 * carried by onSpeechmapConfigs and the curve and index payloads of progress and results.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Drawing;
using Gallavia.NetworkScanner;
using Gallavia.Common;
using Gallavia.FittingSystem;
using Gallavia.Audiometry;
using Exceptions = Gallavia.Exceptions;

namespace Gallavia.Speechmap
{
	/// <summary>
	/// Callbacks that receive an IEqualizer; setMeasurementTest accepts one of each, and both
	/// default to null so callers may omit them.
	/// </summary>
	public delegate void MuteHearingInstrument(IEqualizer equalizer);
	public delegate void UnmuteHearingInstrument(IEqualizer equalizer);

	public interface ISpeechmap
	{
		event EventHandler<Exceptions.ApplicationException> onApplicationException;
		event EventHandler<Exceptions.ServerException> onServerException;
		event EventHandler<Exceptions.UnknownException> onUnknownException;
		event EventHandler<ISpeechmapConfigs> onSpeechmapConfigs;
		event EventHandler<bool> onSetClientData;
		event EventHandler<Assessment> onGetMeasuredRECD;
		event EventHandler<Prescription> onGetClientData;
		event EventHandler<bool> onCalibrated;
		event EventHandler<IEqualizedResults> onEqualized;
		event EventHandler<IMeasurementResults> onCalculateTargets;
		event EventHandler<bool> onCancelTest;
		event EventHandler<IMeasurementProgress> onMeasurementProgress;
		event EventHandler<IMeasurementResults> onMeasurementResults;
		event EventHandler<Image> onScreenCapture;
        event EventHandler<bool> onBinauralSoundFieldAssist;

        bool getAppConfigurations(bool showCalibratedSpeechOnly);
		bool setClientData(IMode mode, Prescription prescription);
		bool getMeasuredRECD(ISide side);
		bool getClientData();
        bool isCalibrated(IMode mode, ISide side);
		bool isEqualized(IMode mode, ISide side);
		bool calculateTargets(IStimulus stimulus, ILevel level, ISide side);
		/// <summary>
		/// Arguments use the same interface types listed by ISpeechmapConfigs and IMode; duration
		/// is nullable, so a caller may leave it unset.
		/// </summary>
		bool setMeasurementTest(IMode mode, ISide side, ITestNumber number, IStimulus stimulus, ILevel level, double? duration, MuteHearingInstrument muteHearingInstrument = null, UnmuteHearingInstrument unmuteHearingInstrument = null);
		bool cancelTest();
        bool cancelBinauralSoundFieldAssist();
        /// <summary>
        /// Takes the same mode, side and test-number triple that setMeasurementTest uses.
        /// </summary>
        bool getTestResults(IMode mode, ISide side, ITestNumber number);
		bool getScreenCapture(IMode mode, ISide side);
		/// <summary>
		/// Takes an ErrorEnum value from the Exceptions namespace rather than an exception object.
		/// </summary>
		bool sendErrorCode(Exceptions.ErrorEnum error);
	}

	/// <summary>
	/// Top of the option tree: modes, sides and test numbers are flat lists, while finer options
	/// sit nested inside each IMode.
	/// </summary>
	public interface ISpeechmapConfigs
	{
		List<IMode> modes { get; }
		List<ISide> sides { get; }
		List<ITestNumber> testnumbers { get; }
	}

	/// <summary>
	/// Nesting runs IMode to instruments to ventings, IMode to stimuli to levels, and IMode to
	/// targets to transducers, language types and binaural options.
	/// </summary>
	public interface IMode
	{
		string title { get; }
		string key { get; }
		List<IInstrument> instruments { get; }
		List<IStimulus> stimuli { get; }
		List<ITarget> targets { get; }
		List<IRECDType> recdtypes { get; }
		List<IRECDEarpiece> recdearpieces { get; }

		string ToString();
	}

	public interface ILanguageType
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface IInstrument
	{
		string title { get; }
		string key { get; }
		List<IVenting> ventings { get; }

		string ToString();
	}

	public interface IVenting
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface ISide
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface IBinaural
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface IStimulus
	{
		string title { get; }
		string key { get; }
		List<ILevel> levels { get; }

		string ToString();
	}

	public interface ILevel
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface ITarget
	{
		string title { get; }
		string key { get; }

		string ToString();
		List<ITransducer> transducers { get; }
		List<ILanguageType> languagetypes { get; }
        List<IBinaural> binaural { get; }
	}

	public interface ITransducer
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface IRECDType
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface IRECDEarpiece
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	public interface ITestNumber
	{
		string title { get; }
		string key { get; }

		string ToString();
	}

	/// <summary>
	/// Per-ear curves for a test still in progress; percentage is nullable, so an update may carry
	/// none.
	/// </summary>
	public interface IMeasurementProgress
	{
		ICurve left_ltass { get; }
		ICurve left_percentile30 { get; }
		ICurve left_percentile99 { get; }
		ICurve right_ltass { get; }
		ICurve right_percentile30 { get; }
		ICurve right_percentile99 { get; }
		int? percentage { get; }
	}

	/// <summary>
	/// Final per-ear curves plus aided and unaided sii values, each nullable so one ear can lack a
	/// figure.
	/// </summary>
	public interface IMeasurementResults
	{
		// Left
		ICurve left_targets { get; }
		ICurve left_ltass { get; }
		ICurve left_percentile30 { get; }
		ICurve left_percentile99 { get; }
		double? left_aidedsii { get; }
		double? left_unaidedsii { get; }

		// Right
		ICurve right_targets { get; }
		ICurve right_ltass { get; }
		ICurve right_percentile30 { get; }
		ICurve right_percentile99 { get; }
		double? right_aidedsii { get; }
		double? right_unaidedsii { get; }
	}

	/// <summary>
	/// Payload type of onEqualized, with separate flags for left, right and binaural.
	/// </summary>
	public interface IEqualizedResults
	{
		bool left { get; }
		bool right { get; }
		bool binaural { get; }
	}
}
