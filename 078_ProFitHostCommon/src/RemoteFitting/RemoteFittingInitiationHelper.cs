/*
 * Carries a remote fitting request through to the start of a cloud remote session. At startup it
 * signs in with the supplied token, refreshes patient data and starts the session. In a running
 * instance it first leaves any open fitting, selects the patient, checks the manufacturer and
 * signs in only if needed. A failing step ends the flow and usually posts an error box through the
 * WPF dispatcher. A static flag under a lock drops a running-instance request while another is
 * still in progress; startup requests are not subject to this flag.
 */
using System;
using System.Threading.Tasks;
using ProFit.Application.MVC;
using ProFit.Application.Main;
using ProFitStringEnums;
using ProFit.Application.Main.Cloud;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.RemoteProgramming.Enums;
using Zenrovio.Shared.Controls.WPF;
using static System.Windows.Application;
using ICloudAuthenticationService = ProFit.RemoteProgramming.Interfaces.ICloudAuthenticationService;
using OfficeSystemRoot = ProFit.OfficeSystem.OfficeSystemRoot;
using SelectPatientResult = ProFit.OfficeSystem.Interfaces.SelectPatientResult;
using ICloudRemoteSessionManager = ProFit.RemoteProgramming.Interfaces.ICloudRemoteSessionManager;
using ICloudDataService = ProFit.RemoteProgramming.Interfaces.ICloudDataService;

namespace ProFit.Host.Common.RemoteFitting
{
	public class RemoteFittingInitiationHelper
	{
		/// <summary>
		/// Shared by every instance; set while a running-application initiation is in progress and
		/// cleared in its finally block.
		/// </summary>
		private static bool _initiatingRemoteFittingFlag = false;
		private static object _initiatingRemoteFittingLock = new object();

		/// <summary>
		/// These properties read static Instance properties on each access, so they return whatever
		/// controller and services are current at call time.
		/// </summary>
		private static IAppSettingsManager AppSettingsManager => AppController.Instance.AppSettingsManager;

        private static ProFitController ProFitController => ProFitController.Instance;

        private static ICloudAuthenticationService CloudAuthenticationService => ProFitController.CloudServiceManager.AuthenticationService;
		
		private static ICloudDataService CloudDataService => ProFitController.CloudServiceManager.DataService;

		private static ICloudRemoteSessionManager RemoteSessionManager => ProFitController.CloudRemoteSessionManager;

		public async Task InitiateRemoteFittingAsync(RemoteFittingInitiationData initiationData, bool isStartup)
		{
			if (isStartup)
			{
				await InitiateRemoteFittingOnStartupAsync(initiationData).ConfigureAwait(false);
			}
			else
			{
				await InitiateRemoteFittingOnRunningApplicationAsync(initiationData).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Signs in with a saved token only when automatic login is enabled; the busy cursor is
		/// restored even if sign-in throws.
		/// </summary>
		public async Task InitiateTelehearLoginWithAuthenticationToken()
		{
			if (AppSettingsManager.IsAutomaticTelehearLoginEnabled)
			{
				try
				{
					ApplicationCursorManager.SetCursor(CursorType.NetworkBusy);
					await CloudAuthenticationService.SignInWithSavedTokenAsync();
				}
				finally
				{
					ApplicationCursorManager.RestoreFromCursor(CursorType.NetworkBusy);
				}
			}
		}

		private static async Task InitiateRemoteFittingOnStartupAsync(RemoteFittingInitiationData initiationData)
		{
			// No fitting exit, patient selection or manufacturer check runs on this path. A failed
			// token sign-in shows the local sign-in error and ends the flow.
			var successfulSignIn = await SignInAsync(initiationData.Email, initiationData.AuthenticationToken).ConfigureAwait(false);
			if (!successfulSignIn)
			{
				ShowRemoteSessionInitiationError(ProFitStringKeys.Profit_RemoteProgramming_RemoteFittingAuthenticationFailedDueToLocalSignInFailure);
				return;
			}

			await CloudDataService.RefreshPatientDataAsync(initiationData.MobilePatientId.ToString()).ConfigureAwait(false);
			await InitiateRemoteFittingAsync().ConfigureAwait(false);
		}

		private static async Task InitiateRemoteFittingOnRunningApplicationAsync(RemoteFittingInitiationData initiationData)
		{
			// The check and the set happen under one lock, so two concurrent requests cannot both
			// proceed; the second returns silently.
			lock (_initiatingRemoteFittingLock)
			{
				if (_initiatingRemoteFittingFlag)
				{
					return;
				}

				_initiatingRemoteFittingFlag = true;
			}

			try
			{
				// Each step below returns early on failure, and the finally block still clears the
				// flag so later requests are accepted.
				if (!ProFitController.CanAutoLaunchRemoteProgrammingSession())
				{
					return;
				}

				// Only NavigationResult.Succeeded counts; the exit step turns any exception into
				// Failed.
				var exitFittingSuccessful = await ExitFittingIfRequiredAsync().ConfigureAwait(false) == NavigationResult.Succeeded;
				if (!exitFittingSuccessful)
				{
					return;
				}

				var successfulPatientSelection = await SelectPatientInOfficeSystem(initiationData).ConfigureAwait(false);
				if (!successfulPatientSelection)
				{
					return;
				}

				var isRunningManufacturerCompatible = IsRunningManufacturerCompatible(initiationData);
				if (!isRunningManufacturerCompatible)
				{
					ShowRemoteSessionInitiationError(ProFitStringKeys.Profit_RemoteProgramming_RemoteFittingIncompatibleManufacturer);
					return;
				}

				var successfulSignIn = await SignInIfRequiredAsync(initiationData.Email, initiationData.AuthenticationToken).ConfigureAwait(false);
				if (!successfulSignIn)
				{
					ShowRemoteSessionInitiationError(ProFitStringKeys.Profit_RemoteProgramming_RemoteFittingAuthenticationFailedDueToLocalSignInFailure);
					return;
				}

				// Patient data is refreshed before InitiateRemoteFittingAsync reads
				// CloudDataService.EnrolledPatientId.
				await CloudDataService.RefreshPatientDataAsync(initiationData.MobilePatientId.ToString()).ConfigureAwait(false);
				await InitiateRemoteFittingAsync().ConfigureAwait(false);
			}
			finally
			{
				lock (_initiatingRemoteFittingLock)
				{
					_initiatingRemoteFittingFlag = false;
				}
			}
		}

		/// <summary>
		/// Compares the requested module id with the one the cloud office system was launched with,
		/// culture-invariant and case-sensitive; a root that is not a cloud office system is always
		/// incompatible.
		/// </summary>
		private static bool IsRunningManufacturerCompatible(RemoteFittingInitiationData initiationData)
		{
			return OfficeSystemManager.CurrentRoot is ICloudOfficeSystemRoot cloudOfficeSystemRoot 
				&& string.Equals(initiationData.ModuleId, cloudOfficeSystemRoot.LaunchModuleIdentifier, StringComparison.InvariantCulture);
		}

		private static async Task InitiateRemoteFittingAsync()
		{
			// A null or empty enrolled id shows the not-enrolled error, and no session is started.
			if (string.IsNullOrEmpty(CloudDataService.EnrolledPatientId))
			{
				ShowRemoteSessionInitiationError(ProFitStringKeys.Profit_RemoteProgramming_RemoteFittingAuthenticationFailedDueToNotEnrolledPatient);
				return;
			}

			await RemoteSessionManager.InitiateRemoteSessionAsync(CloudDataService.EnrolledPatientId).ConfigureAwait(false);
		}

		private static async Task<NavigationResult> ExitFittingIfRequiredAsync()
		{
			// Runs on the UI dispatcher and awaits the result. The exit context is disposed after
			// NavigateToWelcome returns, and any exception is logged and reported as Failed.
			return await ExecuteWithinApplicationContextAsync(() =>
			{
				try
				{
					using (ProFitController.InitializeSessionExitContext(false, true, true, null, UITranslator.GetString(ProFitStringKeys.Profit_RemoteProgramming_RemoteFittingSessionExitMessage), false))
					{
						return ProFitController.NavigateToWelcome();
					}
				}
				catch (Exception ex)
				{
					BasicLogManager.GetLogger(nameof(RemoteFittingInitiationHelper)).Error("Unexpected error initiating remote fitting session.", ex);
					return NavigationResult.Failed;
				}
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// There are three cases. With no signed-in user, it signs in. With a different email,
		/// compared case-sensitively, it disables automatic login, signs out and signs in again.
		/// With the same email, it keeps the session and returns true.
		/// </summary>
		private static async Task<bool> SignInIfRequiredAsync(string email, string authenticationToken)
		{
			var currentUserEmailAddress = CloudAuthenticationService.CurrentUser?.EmailAddress;
			if (string.IsNullOrEmpty(currentUserEmailAddress))
			{
				return await SignInAsync(email, authenticationToken).ConfigureAwait(false);
			}

			if (!string.Equals(currentUserEmailAddress, email, StringComparison.InvariantCulture))
			{
				AppSettingsManager.IsAutomaticTelehearLoginEnabled = false;
				await CloudAuthenticationService.SignOutAsync().ConfigureAwait(false);
				return await SignInAsync(email, authenticationToken).ConfigureAwait(false);
			}

			return true;
		}

		private static async Task<bool> SignInAsync(string email, string authenticationToken)
		{
			return await CloudAuthenticationService.SignInWithTokenAsync(email, authenticationToken).ConfigureAwait(false) == CloudSignInResult.Succeeded;
		}

		private static async Task<bool> SelectPatientInOfficeSystem(RemoteFittingInitiationData initiationData)
		{
			// For a cloud office system root, the patient is first selected by id. AlreadySelected
			// succeeds, while multiple or no matches show a specific error and fail. Any other
			// result falls through to the manual prompt, and other roots go straight to it.
			if (OfficeSystemManager.CurrentRoot is ICloudOfficeSystemRoot cloudOfficeSystemRoot)
			{
				var autoSelectResult = cloudOfficeSystemRoot.SelectPatientUsingIdentifier(initiationData.OfficeSystemPatientId?.ToString());
				if (autoSelectResult == SelectPatientResult.AlreadySelected)
				{
					return true;
				}

				if (autoSelectResult == SelectPatientResult.MultiplePatientsFound || autoSelectResult == SelectPatientResult.NoPatientsFound)
				{
					ExecuteWithinApplicationContext(() => CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionInitiationPatientSelectionError(autoSelectResult));
					return false;
				}
			}

			// The prompt runs on the dispatcher; if it returns false, the no-selected-patient
			// error is shown.
			if (await ExecuteWithinApplicationContextAsync(() => OfficeSystemRoot.Instance.PromptForCurrentPatient(false)).ConfigureAwait(false))
			{
				return true;
			}

			ShowRemoteSessionInitiationError(ProFitStringKeys.Profit_RemoteProgramming_RemoteFittingAuthenticationFailedDueToNoSelectedPatient);
			return false;
		}

		private static void ShowRemoteSessionInitiationError(ProFitStringKeys messageKey)
		{
			ExecuteWithinApplicationContext(() => CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionInitiationError(messageKey));
		}

		/// <summary>
		/// BeginInvoke queues the action and returns without waiting, so error boxes never hold up
		/// the calling flow.
		/// </summary>
		private static void ExecuteWithinApplicationContext(Action action)
		{
			Current.Dispatcher.BeginInvoke(action);
		}

		/// <summary>
		/// InvokeAsync runs the function on the UI thread, and the caller awaits its return value.
		/// </summary>
		private static async Task<T> ExecuteWithinApplicationContextAsync<T>(Func<T> action)
		{
			return await Current.Dispatcher.InvokeAsync(action);
		}
	}
}
