/*
 * Declares the host office system as the program sees it: events for patient and client changes,
 * the current client, user and starting item, flags for what the host supports, and first-run
 * region and locale settings. Its calls initialize, connect, prompt for patients, open audiogram
 * views, serialize a fitting report and shut down.
 */
using System;

using ProFit.Framework.Components;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The office system the program runs in: its current client, user and starting item, and what
	/// it supports.
	/// </summary>
	public interface IOfficeSystemRoot
	{
		event EventHandler BeginResourceLocalization;
		event EventHandler CurrentClientRemoved;
		event EventHandler CurrentClientAdded;
		event EventHandler PatientChanged;
		event EventHandler PatientUpdated;

		OfficeSystemName OfficeSystemName { get; }
		string OfficeSystemDisplayName { get; }
		bool IsInitialized { get; }
		bool IsInOfflineMode { get; }
		IOfficeSystemClient CurrentClient { get; }
		bool HasCurrentClient { get; }
		string CurrentClientLastNameFirstName { get; }
		IOfficeSystemUser CurrentUser { get; }
		IOfficeSystemItem StartingItem { get; }
		string Version { get; }
		bool CanSave { get; }
		bool CanRetrieveAudiogram { get; }
		bool SupportsSwitchingClients { get; }
		bool AllowsPriorDaySessionUpdates { get; }
		bool SupportsFastData { get; }
		int MaxFastDataSize { get; }
		bool SupportsAutoRealEar { get; }
		bool ConvertsSessionTimestampToLocal { get; }
		bool SupportsAudiogramReport { get; }
		/// <summary>
		/// IsLaunchedAsStandalone is the only settable member here, so callers can change it after
		/// the root is created.
		/// </summary>
		bool IsLaunchedAsStandalone { get; set; }
		bool ConnectionOccured { get; }
		string FirstRunRegion { get; }
		string FirstRunCountry { get; }
		string FirstRunTargetAudience { get; }
		string FirstRunLocale { get; }
		IOfficeSystemClientlessAudiogramProvider ClientlessAudiogramProvider { get; }

		/// <summary>
		/// Takes the initialization criteria as an untyped array, and a callback whose nullable
		/// Guid result lets it return no patient id.
		/// </summary>
		bool Initialize(object[] initializationCriteria, Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId);
		bool ConnectToOfficeSystem();
		bool PromptForCurrentPatientIfNecessary(bool isInitializing = false);
		bool PromptForCurrentPatient(bool isInitializing = false);
		void PromptForOfflinePatientDetails(IReadOnlyPair<OfficeSystem.OfflinePatient> potentialOfflinePatients);
		void PromptForOfflinePatientIfNecessary(IReadOnlyPair<OfficeSystem.OfflinePatient> potentialOfflinePatients, string truncatedOfficeSystemPatientName);
		bool InvokeAudiogram();
		void InvokeClient();
		byte[] SerializeFittingReport(bool autoIncludeSessionNotes);
		void LaunchAudiogramEditor();
		void SuspendHostEvents();
		void ResumeHostEvents();
		bool TryGetExceptionCause(Exception ex, out string exceptionCause);
		void Shutdown();
	}
}
