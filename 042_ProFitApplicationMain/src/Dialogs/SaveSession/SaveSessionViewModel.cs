/*
 * Backs the save-session prompt by exposing the title, buttons and a composed message from a
 * SessionSaveModel, letting the user edit the description stored on that model, and deciding
 * whether session-notes alerts, links and export controls show. Closing goes through CloseCommand
 * or the session-notes link; both record a DialogResult and invoke the supplied close callback.
 * When pending-write status is not suppressed, it listens for pending-write changes on connected
 * hearing aids and re-raises Message so the pending-changes line stays current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.SaveSession;

public class SaveSessionViewModel : ViewModelBase
{
    private readonly SessionSaveModel _saveModel;
    private readonly Action? _close;
    private DelegateCommand? _navigateToSessionNotesCommand;

    /// <summary>
    /// Built anew on each access from the bound fitting state; either side may be null when no
    /// state or instrument is bound, so callers filter those out.
    /// </summary>
    private static IEnumerable<IFittingInstrument?> FittingInstruments => new List<IFittingInstrument?>
    {
        CurrentViewManager.Instance.BoundFittingState?.LeftFittingInstrument,
        CurrentViewManager.Instance.BoundFittingState?.RightFittingInstrument
    };

    /// <summary>
    /// Read once at construction from the session's fitting controller model; the session-notes
    /// visibility properties below derive from it.
    /// </summary>
    private readonly SessionNotesModel _sessionNotes = AppController.Instance.SessionController.FittingController.Model.SessionNotes;

    public SessionNotesExportViewModel ExportViewModel { get; } = new("Save Dialog");


    public SaveSessionViewModel(SessionSaveModel sessionSaveModel, Action? close) : base(null)
    {
        _close = close;
        _saveModel = sessionSaveModel.ThrowIfNull();
        // Fixed at construction: only a new save with no preset description allows entry, e.g.
        // SaveNew true with CustomDescription "x" gives false.
        AllowDescriptionEntry = _saveModel.SaveNew && _saveModel.CustomDescription is null;
        DialogResult = DialogResult.None;
        CloseCommand = new DelegateCommand(ExecuteClose);

        SubscribeToEvents();
    }


    public string? Title => _saveModel.PromptTitle;

    public MessageBoxButtons Buttons => _saveModel.PromptButtons;

    /// <summary>
    /// Recomputed on each read and joined in order: the exit-context prompt as markdown, the
    /// pending-changes status for a live fitting unless suppressed, then PromptMessage; returns
    /// null when all are absent.
    /// </summary>
    public string? Message
    {
        get
        {
            StringBuilder messageBuilder = new();

            if (_saveModel.SessionExitContext?.SavePromptMessage is not null)
            {
                messageBuilder.AppendMarkdown(_saveModel.SessionExitContext.SavePromptMessage);
            }


            FittingController? controller = CurrentViewManager.Instance.BoundFittingController;
            if (controller is not null && controller.Model.IsThereALiveFitting)
            {
                if (_saveModel.SessionExitContext?.SavePromptSuppressPendingWritesStatus is not true)
                {
                    // When earlier text exists both checks pass, because the first newline keeps
                    // the length above zero, so two newlines leave a blank line between sections.
                    if (messageBuilder.Length > 0)
                    {
                        messageBuilder.Append(Environment.NewLine);
                    }

                    if (messageBuilder.Length > 0)
                    {
                        messageBuilder.Append(Environment.NewLine);
                    }

                    messageBuilder.Append(controller.GetInstrumentsWithPendingChangesToWrite().Any()
                        ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HasPendingConfigurationChanges)
                        : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NO_PendingConfigurationChanges));
                }
            }

            if (_saveModel.PromptMessage is not null)
            {
                if (messageBuilder.Length > 0)
                {
                    messageBuilder.Append(Environment.NewLine);
                }

                if (messageBuilder.Length > 0)
                {
                    messageBuilder.Append(Environment.NewLine);
                }

                messageBuilder.Append(_saveModel.PromptMessage);
            }

            return messageBuilder.Length > 0 ? messageBuilder.ToString() : null;
        }
    }

    public bool AllowDescriptionEntry { get; }

    public string? CustomDescription
    {
        get => _saveModel.CustomDescription;
        set
        {
            _saveModel.CustomDescription = value;
        }
    }

    public int MaxCustomDescriptionLength => OfficeSystemLibrary.Instance.MaxItemRecordDescriptionLength;

    public bool IsLiveCloudCapableFitting => AppController.Instance.AreWeInACloudConnectedFitting();
    /// <summary>
    /// A null exit context counts as cancellable; the alert then shows only for incomplete notes,
    /// and is false whenever cancelling is not allowed.
    /// </summary>
    public bool ShowSessionNotesAlert => _saveModel.SessionExitContext?.AllowCancel ?? true ? _sessionNotes?.IsIncomplete ?? false : false;
    /// <summary>
    /// Same cancel rule, but it also shows when the notes carry no user content, e.g. complete but
    /// empty notes give true.
    /// </summary>
    public bool ShowSessionNotesLink => _saveModel.SessionExitContext?.AllowCancel ?? true ? (_sessionNotes?.IsIncomplete ?? false) || (_sessionNotes?.HasUserProvidedContent == false) : false;
    /// <summary>
    /// True only when the notes exist, are complete and hold user content; a null anywhere along
    /// the way yields false.
    /// </summary>
    public bool ShowSessionNotesExportAndCopy => _sessionNotes?.IsIncomplete == false ? _sessionNotes?.HasUserProvidedContent ?? false : false;
    public ICommand NavigateToSessionNotesCommand => _navigateToSessionNotesCommand ??= new DelegateCommand(_ =>
    {
        // Tracking Code
        DataTracking.TrackData.TrackSessionNotesLinkClicked(ShowSessionNotesAlert ? "Save Dialog Alert" : "Save Dialog");

        // The navigation is queued on the dispatcher rather than run here, so the Cancel close
        // below happens before the view switch runs.
        _ = System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => AppController.Instance.SessionController.FittingController.NavigateToView(FittingViewType.SessionNotes)));
        ExecuteClose(DialogResult.Cancel);
    });


    public DialogResult DialogResult { get; private set; }

    public ICommand CloseCommand { get; }


    /// <summary>
    /// Ignores any parameter that is not a DialogResult, leaving the dialog open and DialogResult
    /// unchanged.
    /// </summary>
    private void ExecuteClose(object? parameter)
    {
        if (parameter is DialogResult dr)
        {
            DialogResult = dr;
            _close?.Invoke();
        }
    }

    /// <summary>
    /// Subscribes only for hearing-aid instruments that already have pending writes when the dialog
    /// opens; null entries drop out because their Source comparison is false.
    /// </summary>
    private void SubscribeToEvents()
    {
        if (_saveModel.SessionExitContext?.SavePromptSuppressPendingWritesStatus is not true)
        {
            foreach (IFittingInstrument? fi in FittingInstruments.Where(f => f?.Source == FittingInstrumentSource.HearingAid))
            {
                ISideConnectionStatusServices connectionAndStatusServices =
                    fi.SideCommServices.GetInterface<ISideConnectionStatusServices>();

                if (connectionAndStatusServices.HasPendingChangesToWrite)
                {
                    connectionAndStatusServices.HasPendingChangesToWriteChanged += StatusHasPendingChangesToWriteChangedEventHandler;
                }
            }
        }
    }

    private void StatusHasPendingChangesToWriteChangedEventHandler(object? sender, System.EventArgs e)
    {
        OnPropertyChanged(nameof(Message));
    }
}
