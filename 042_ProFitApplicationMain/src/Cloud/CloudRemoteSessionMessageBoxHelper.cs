/*
 * Shows localized modal dialogs for the cloud remote session flow and keeps no state between
 * calls. Each public method looks up its title and message text through UITranslator by string
 * key. Confirmations go through ShowConfirmationMessage, which shows two buttons and turns the
 * returned string into a bool. Errors and warnings go through ShowErrorMessage, which shows a
 * single OK button with a critical icon and hands the message box's returned string back to the
 * caller. ShowRemoteSessionInitiationErrorMessage builds its own single-button dialog and discards
 * the result.
 */
using System;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interfaces;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Cloud;

public static class CloudRemoteSessionMessageBoxHelper
{
	#region Methods

	/// <summary>
	/// Builds the same single-OK critical dialog as ShowErrorMessage but throws the result away, so
	/// callers learn nothing about how it was closed.
	/// </summary>
	public static void ShowRemoteSessionInitiationErrorMessage()
	{
        var problem = UITranslator.GetString(ProFitStringKeys.RemoteSessionInitiationMessageBoxTitle);
        var supportMessage = UITranslator.GetString(ProFitStringKeys.RemoteSessionInitiationErrorMessage);
        var closeButton = UITranslator.GetString(ProFitStringKeys.OK);

        _ = SimpleCustomWpfMessageBox.ShowWithCustomButtons(supportMessage, problem, closeButton, true,
                                               CustomMessageBoxIcon.Critical);
    }

	/// <summary>
	/// Returns true only when the user picks the Yes button; any other returned text gives false.
	/// </summary>
	public static bool ShowEndRemoteSessionInitiationConfirmation()
	{
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndInitiationConfirmationTitle);
        var confirmation = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndInitiationConfirmationMessage);
		return ShowConfirmationMessage(title, confirmation);
	}

    /// <summary>
    /// Pairs the end-confirmation title with the second end-initiation message key, so it serves
    /// both a plain active session and an initiation whose connection is already established.
    /// </summary>
    public static bool ShowEndRemoteSessionConfirmation()
    {
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndConfirmationTitle);
        var confirmation = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndInitiationConfirmationMessage2);
        return ShowConfirmationMessage(title, confirmation);
    }

    public static bool ShowEndDirtyRemoteSessionWithConnectedPatientConfirmation()
    {
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndConfirmationTitle);
        var confirmation = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndWithConnectedPatientConfirmationMessage);
        return ShowConfirmationMessage(title, confirmation);
    }

    /// <summary>
    /// Unlike the other confirmations, this relabels the buttons OK and Cancel. The result is still
    /// true only when the returned text equals the OK label, because ShowConfirmationMessage
    /// compares against whichever first-button label it was given.
    /// </summary>
    public static bool ShowEndDirtyRemoteSessionWithDisconnectedPatientConfirmation()
    {
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndConfirmationTitle);
        var confirmation = UITranslator.GetString(ProFitStringKeys.RemoteSessionEndWithDisconnectedPatientConfirmationMessage);
        var yesButton = UITranslator.GetString(ProFitStringKeys.OK);
        var noButton = UITranslator.GetString(ProFitStringKeys.Cancel);
        return ShowConfirmationMessage(title, confirmation, yesButton: yesButton, noButton: noButton);
    }

    public static string ShowRemoteSessionDisconnectionError()
    {
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionDisconnectionErrorTitle);
        var error = UITranslator.GetString(ProFitStringKeys.RemoteSessionDisconnectionErrorMessage);
	    return ShowErrorMessage(title, error);
    }

    /// <summary>
    /// Reuses the disconnection title but carries the interrupted-connection warning text.
    /// </summary>
    public static string ShowRemoteSessionConnectionInterruptedWarning()
    {
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionDisconnectionErrorTitle);
        var warning = UITranslator.GetString(ProFitStringKeys.RemoteSessionConnectionInterruptedWarningMessage);
        return ShowErrorMessage(title, warning);
    }

    public static string ShowRemoteSessionUserDroppedFromCloudError()
    {
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionConnectionDroppedTitle);
        var error = UITranslator.GetString(ProFitStringKeys.RemoteSessionConnectionDroppedMessage);
        return ShowErrorMessage(title, error);
    }

    /// <summary>
    /// Not found, several found, and a locked or not switchable patient have messages. Any other
    /// result throws ArgumentOutOfRangeException before a dialog is shown.
    /// </summary>
    public static string ShowRemoteSessionInitiationPatientSelectionError(SelectPatientResult autoSelectResult)
    {
        // Maps the selection result to a message key. PatientLocked and PatientMismatch share the
        // no-selected-patient authentication message. For example, MultiplePatientsFound selects
        // RSMultiPatientsFound.
        var errorKey = autoSelectResult switch
                       {
                           SelectPatientResult.PatientNotFound => ProFitStringKeys.RSPatientNotFound,
                           SelectPatientResult.MultiplePatientsFound => ProFitStringKeys.RSMultiPatientsFound,
                           SelectPatientResult.PatientLocked or SelectPatientResult.PatientMismatch => ProFitStringKeys.Profit_RemoteProgramming_RemoteFittingAuthenticationFailedDueToNoSelectedPatient,
                           _ => throw new ArgumentOutOfRangeException(nameof(autoSelectResult))
                       };

        return ShowRemoteSessionInitiationError(errorKey);
    }

    /// <summary>
    /// Overload for a string key: it translates the key and shows it under the initiation title.
    /// </summary>
    public static string ShowRemoteSessionInitiationError(ProFitStringKeys messageKey)
    {
        var title = UITranslator.GetString(ProFitStringKeys.RemoteSessionInitiationMessageBoxTitle);
        var error = UITranslator.GetString(messageKey);
        return ShowErrorMessage(title, error);
    }

    /// <summary>
    /// Overload for text that is already built: the message is shown as given, and only the title
    /// is translated.
    /// </summary>
    public static string ShowRemoteSessionInitiationError(string message)
    {
        return ShowErrorMessage(UITranslator.GetString(ProFitStringKeys.RemoteSessionInitiationMessageBoxTitle), message);
    }

	private static bool ShowConfirmationMessage(string title, string confirmation, string yesButton = null, string noButton = null)
    {
        // A null label falls back to the translated Yes or No text. This is what gives every
        // confirmation except the OK/Cancel variant its default buttons.
        var yes = yesButton ?? UITranslator.GetString(ProFitStringKeys.Yes);
        var no = noButton ?? UITranslator.GetString(ProFitStringKeys.No);
        var canceled = SimpleCustomWpfMessageBox.ShowWithCustomButtons(confirmation, title,
                                                                       yes, isButton1Default: true,
                                                                       no, isButton2Default: false,
                                                                       icon: CustomMessageBoxIcon.None);
        // Ordinal comparison against the label actually shown on the first button. For example,
        // with OK/Cancel buttons a returned "OK" gives true, and a returned "Cancel" or any other
        // text gives false.
        return string.Equals(canceled, yes, StringComparison.Ordinal);
	}

    private static string ShowErrorMessage(string title, string error)
    {
        // Error dialogs always carry a single translated OK button. The caller receives the
        // message box's returned string unchanged.
        var buttonText = UITranslator.GetString(ProFitStringKeys.OK);
        return SimpleCustomWpfMessageBox.ShowWithCustomButtons(error, title,
                                                              buttonText, true,
                                                              CustomMessageBoxIcon.Critical);
    }

    #endregion
}
