using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

using Gallavia.Exceptions;
using Gallavia.Common;
using Gallavia.Speechmap;
using Gallavia.Audiometry;

namespace Gallavia.FittingSimulator
{
	public partial class Speechmap : ISpeechmap
	{
		/// <summary>
		/// Holds the current hearing instruments model like P20-DAI, T30-D, etc...
		/// </summary>
		private IModel _TargetModel;
		/// <summary>
		/// Gallavia server version
		/// </summary>
		private Version _ServerVersion;
		/// <summary>
		/// Audiogram adapter instance
		/// </summary>
		private IAudiogramAdapter _audiogramAdapter;
		/// <summary>
		/// Specifies wether or not to perform sound field assist
		/// between equalization and measurement
		/// </summary>
		private bool _binauralAssistedEQ;

		#region Events
		#region Exceptions events

		/// <summary>
		/// Raised when the fitting simulator returns an error
		/// </summary>
		public event EventHandler<ServerException> onServerException;
		/// <summary>
		/// Each raiser checks for subscribers first, because raising an event with no handlers
		/// would throw a NullReferenceException. With no subscriber, the notification is silently
		/// dropped.
		/// </summary>
		private void ServerException(ServerException _exception)
		{
			// The field is read twice, so a handler removed on another thread between the check
			// and the call could leave it null. Configurations arrive on a background thread, so
			// this applies to events raised there.
			if (onServerException != null)
				onServerException(this, _exception);
		}
		/// <summary>
		/// Raised when a required argument is missing or invalid
		/// </summary>
		public event EventHandler<Gallavia.Exceptions.ApplicationException> onApplicationException;
		private void ApplicationException(Gallavia.Exceptions.ApplicationException _exception)
		{
			if (onApplicationException != null)
				onApplicationException(this, _exception);
		}
		/// <summary>
		/// Raised for unknown exceptions
		/// </summary>
		public event EventHandler<UnknownException> onUnknownException;
		private void UnknownException(UnknownException _exception)
		{
			if (onUnknownException != null)
				onUnknownException(this, _exception);
		}
		#endregion
		#region Main Events
		/// <summary>
		/// Event is rasied when getAppConfigurations returns the xml configuration file from the fitting
		/// simulator
		/// </summary>
		public event EventHandler<ISpeechmapConfigs> onSpeechmapConfigs;

		/// <summary>
		/// Invoked from the configuration thread started by getAppConfigurations. Handlers that
		/// touch UI controls must marshal back to the UI thread themselves.
		/// </summary>
		private void AppConfigs(ISpeechmapConfigs _configs)
		{
			if (onSpeechmapConfigs != null)
				onSpeechmapConfigs(this, _configs);
		}
				/// <summary>
		/// Event is raised when setClientData gets an ack from the fitting simulator
		/// </summary>
		public event EventHandler<bool> onSetClientData;
		private void SetClientData(bool _onSetClientData)
		{
			if (onSetClientData != null)
				onSetClientData(this, _onSetClientData);
		}
		/// <summary>
		/// Event is raised when getClientData returns Benefits and Acceptance
		/// Results if any where saved on the server.
		/// Pure Tone beore and after results.
		/// RECD pre and post results.
		/// Test Environment.
		/// </summary>
		public event EventHandler<Prescription> onGetClientData;
		private void GetClientData(Prescription _onGetClientData)
		{
			if (onGetClientData != null)
				onGetClientData(this, _onGetClientData);
		}
		/// <summary>
		/// Event is raised when getMeasuredRECD returns a correction
		/// measured to apply to the selected equalization method.
		/// </summary>
		public event EventHandler<Assessment> onGetMeasuredRECD;
		private void GetMeasuredRECD(Assessment _onGetMeasuredRECD)
		{
			if (onGetMeasuredRECD != null)
				onGetMeasuredRECD(this, _onGetMeasuredRECD);
		}
		/// <summary>
		/// Event is raised when calibrateProbeTube returns true if the calibration of the
		/// probe tube was successful.
		/// </summary>
		public event EventHandler<bool> onCalibrated;
		private void Calibrated(bool _onCalibrated)
		{
			if (onCalibrated != null)
				onCalibrated(this, _onCalibrated);
		}
		/// <summary>
		/// Event is raised when checkMeasurementStatus returns true when the equalization
		/// has been successful.
		/// </summary>
		public event EventHandler<IEqualizedResults> onEqualized;
		private void Equalized(IEqualizedResults _onEqualized)
		{
			if (onEqualized != null)
				onEqualized(this, _onEqualized);
		}
		/// <summary>
		/// Event is raised when checkMeasurementStatus returns true when the calculation of
		/// targets is complete.
		/// </summary>
		public event EventHandler<IMeasurementResults> onCalculateTargets;
		private void CalculateTargets(IMeasurementResults _onCalculateTargets)
		{
			if (onCalculateTargets != null)
				onCalculateTargets(this, _onCalculateTargets);
		}
		/// <summary>
		/// Carries the outcome of a cancel request as a bool. The raiser does not check the value
		/// and passes it on as given.
		/// </summary>
		public event EventHandler<bool> onCancelTest;
		private void CancelTest(bool _onCancelTest)
		{
			if (onCancelTest != null)
				onCancelTest(this, _onCancelTest);
		}

		/// <summary>
		/// Event is raised when getClientSaveProgress returns the status of the ongoing process. This event
		/// is raised as soon as trigSaveClient is called
		/// </summary>
		public event EventHandler<IMeasurementProgress> onMeasurementProgress;
		/// <summary>
		/// Can fire repeatedly during one run, once for each progress value passed in, before the
		/// results event.
		/// </summary>
		private void MeasurementProgress(IMeasurementProgress _measurementProgress)
		{
			if (onMeasurementProgress != null)
				onMeasurementProgress(this, _measurementProgress);
		}
		/// <summary>
		/// Event is raised when getMeasurementResults returns the output if the Speechmap process.
		/// </summary>
		public event EventHandler<IMeasurementResults> onMeasurementResults;
		private void MeasurementResults(IMeasurementResults _measurementResults)
		{
			if (onMeasurementResults != null)
				onMeasurementResults(this, _measurementResults);
		}
		/// <summary>
		/// Event is raised when getScreenCapture returns an image that was requested from the server. 
		/// </summary>
		public event EventHandler<Image> onScreenCapture;
		/// <summary>
		/// The Image is handed to subscribers as is. Every handler receives the same instance.
		/// </summary>
		private void ScreenCapture(Image _onScreenCapture)
		{
			if (onScreenCapture != null)
				onScreenCapture(this, _onScreenCapture);
		}
		#region Initial Binaural Sound Field Assist
		public event EventHandler<bool> onBinauralSoundFieldAssist;
		/// <summary>
		/// The bool is passed straight through as the active state of the binaural sound field
		/// assist.
		/// </summary>
		private void BinauralSoundFieldAssist(bool _active)
		{
			if (onBinauralSoundFieldAssist != null)
				onBinauralSoundFieldAssist(this, _active);
		}
		#endregion
		#endregion
		#endregion

		/// <summary>
		/// to stop test
		/// </summary>
		private bool _Cancel_Measurement;
		/// <summary>
		/// used to exit binaural sound field assist test
		/// </summary>
		private bool _Cancel_BinauralSoundFieldAssist;
		/// <summary>
		/// This is the cancel flag for the ProbeGUIDE step, kept apart from the measurement and
		/// sound field assist flags so each step can be stopped on its own.
		/// </summary>
		private bool _Cancel_ProbeGUIDE;
		private List<ISide> _sides;
		/// <summary>
		/// Stores an instance of the binaural fitting simulator client data
		/// </summary>
		private Prescription clientData;
		/// <summary>
		/// Stores an instance of the base class for fitting simulator configuration
		/// </summary>
		private ISpeechmapConfigs configs;

		// Used for formatting strings to a numeric value
		private System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model"></param>
		/// <param name="serverVersion"></param>
		/// <param name="audiogramAdapter"></param>
		/// <param name="binauralAssistedEQ">When true, the binaural sound field assist audiometery test will be performed between equalization and measurement.</param>
		internal Speechmap(IModel model, string serverVersion, IAudiogramAdapter audiogramAdapter, bool binauralAssistedEQ)
		{
			_TargetModel = model;
			_ServerVersion = new Version(serverVersion);
			_audiogramAdapter = audiogramAdapter;
			// Read later to decide whether the binaural sound field assist runs between
			// equalization and measurement. It is fixed for the life of this instance.
			_binauralAssistedEQ = binauralAssistedEQ;
		}

		/// <summary>
		/// Connects to the server and gets the configuration xml
		/// </summary>
		public bool getAppConfigurations(bool ShowCalibratedSpeechOnly)
		{
			// Runs the fetch on a new foreground thread, so this call returns at once and an
			// unfinished fetch keeps the process alive until it ends. The configurations reach the
			// caller only through onSpeechmapConfigs, and any failure only through the exception
			// events, raised on that worker thread rather than the caller's.
			Thread t = new Thread(() =>
			{
				getAppConfigs(ShowCalibratedSpeechOnly);
			});
			t.Start();
			// Always true, even if the thread later fails. It only means the fetch was started,
			// never that configurations were received.
			return true;
		}
	}
}
