/*
 * Decides whether an exception is dealt with here, returning true when it is and false to leave it
 * to other handlers. Known types are tested in a fixed order, and each either shows a translated
 * message box or device dialog, or is swallowed silently. Any other exception is searched through
 * its chain of inner exceptions for a cause the office system can explain.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using ProFit.Framework.Undo;
using ProFit.Application.MVC;
using ProFit.OfficeSystem;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using ProFitStringEnums;

namespace ProFit.Application.Main.Dialogs;

public class ProFitExceptionDialogHandler : IExceptionHandler
{
    #region Fields and Constants

    private readonly IGeneralDialogService _generalDialogService;

    #endregion

    public ProFitExceptionDialogHandler(IGeneralDialogService generalDialogService)
    {
        _generalDialogService = generalDialogService;
    }

    public bool TryHandleException(Exception ex)
    {
        // Thread aborts count as handled and show nothing.
        if (ex is ThreadAbortException)
        {
            return true;
        }

        // The keepalive check runs for every exception except thread aborts, before any type test.
        CommunicationsTaskRunner.CheckForEndlessKeepaliveResponsesAndLogIfFound(Side.Unknown, ex);

        if (ex is SerializationException)
        {
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringInt.InvalidSerializationArguments),
                UITranslator.GetString(ProFitStringInt.MemoryError),
                Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.Information, string.Empty, null);
            return true;
        }
        else if (ex is CorruptMultiToneSerializationException || ex?.InnerException is CorruptMultiToneSerializationException)
        {
            // Matches the corrupt serialization type on the exception itself or one level down as
            // its inner exception, but no deeper.
            _generalDialogService.ShowUnableToStartFittingDueToBadDevice();
            return true;
        }
        else if (ex.InnerException is UndoFilePermissionException)
        {
            // Only the inner exception is tested here, so an UndoFilePermissionException thrown
            // directly falls through to the later checks.
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringInt.UndoFileCannotBeWritten),
                UITranslator.GetString(ProFitStringInt.CannotUseUndo),
                Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.Information, string.Empty, null);
            return true;
        }
        else if (ex is CommunicationsException)
        {
            // Communications exceptions are treated as handled without any message.
            return true;
        }

        return TryHandleOfficeSystemException(ex);
    }

    public bool TryHandleOfficeSystemException(Exception ex)
    {
        // Walks from the outer exception inward and stops at the first one the office system gives
        // a cause for. For example, a wrapper whose inner exception is recognised shows that inner
        // exception's cause.
        for (var current = ex; current != null; current = current.InnerException)
        {
            string cause;
            if (OfficeSystemRoot.Instance.TryGetExceptionCause(current, out cause))
            {
                var title = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringInt.CannotAccessSystemDirectory), OfficeSystemRoot.Instance.OfficeSystemName);
                var message = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringInt.MayBeCausedBy), cause);

                // The log entry carries the outer exception, not the matched inner one, so the
                // whole chain is logged.
                ProFitController.Logger.Info(message, ex);

                SimpleCustomWpfMessageBox.Show(message, title,
                    Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.Information, string.Empty, null);
                return true;
            }
        }
        return false;
    }
}
