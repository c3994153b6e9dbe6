/*
 * Holds the self-check outcome for one side in one of three states: not supported, supported with
 * no results, or supported with results. Each refresh method sets the properties it touches and
 * then raises notifications for all of them through FireAllPropertyChanged, because the
 * auto-property setters raise nothing themselves. Side is fixed at construction.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System.Windows.Input;
  using PRINOZO.Common.ComponentFramework.Data;
  using ProFit.Framework.Components;
  using Zenrovio.Shared.Framework.MVVM;

  public class SelfCheckResults : BaseNotifyPropertyChanged
  {
    public SelfCheckResults(FittingSide side)
    {
      this.Side = side;
    }

    /// <summary>
    /// Clears the description and resets all four statuses to Undefined. LaunchSelfCheckCommand,
    /// DiagnosticsAttemptedCount and ImageUri keep their previous values.
    /// </summary>
    public void RefreshNotSupported()
    {
      this.IsSelfCheckSupported = false;
      this.IsDataAvailable = false;

      this.ResultDescription = string.Empty;
      this.DirectionalMicStatus = SelfCheckStatus.Undefined;
      this.OmniMicStatus = SelfCheckStatus.Undefined;
      this.CircuitStatus = SelfCheckStatus.Undefined;
      this.ReceiverStatus = SelfCheckStatus.Undefined;

      this.FireAllPropertyChanged();
    }

    /// <summary>
    /// Stores the launch command for the view. DiagnosticsAttemptedCount and ImageUri keep whatever
    /// an earlier RefreshResults set.
    /// </summary>
    public void RefreshNoResults(ICommand launchSelfCheckCommand, string resultDescription)
    {
      this.IsSelfCheckSupported = true;
      this.IsDataAvailable = false;
      this.ResultDescription = resultDescription;
      this.LaunchSelfCheckCommand = launchSelfCheckCommand;

      this.DirectionalMicStatus = SelfCheckStatus.Undefined;
      this.OmniMicStatus = SelfCheckStatus.Undefined;
      this.CircuitStatus = SelfCheckStatus.Undefined;
      this.ReceiverStatus = SelfCheckStatus.Undefined;

      this.FireAllPropertyChanged();
    }

    /// <summary>
    /// LaunchSelfCheckCommand is not touched here, so a command from an earlier RefreshNoResults
    /// stays in place.
    /// </summary>
    public void RefreshResults(string resultDescription, int diagnosticsAttemptedCount, string imageUri, SelfCheckStatus directionalMicStatus, SelfCheckStatus omniMicStatus, SelfCheckStatus circuitStatus, SelfCheckStatus receiverStatus)
    {
      this.IsSelfCheckSupported = true;
      this.IsDataAvailable = true;
      this.ResultDescription = resultDescription;
      this.DiagnosticsAttemptedCount = diagnosticsAttemptedCount;
      this.ImageUri = imageUri;
      this.DirectionalMicStatus = directionalMicStatus;
      this.OmniMicStatus = omniMicStatus;
      this.CircuitStatus = circuitStatus;
      this.ReceiverStatus = receiverStatus;

      this.FireAllPropertyChanged();
    }

    /// <summary>
    /// None of the setters notify, so this has to run after any change for bindings to update. Each
    /// property is named explicitly, so a new property also needs a line here. Side is left out
    /// because it never changes after construction. Being public, it also lets callers re-raise
    /// every notification without changing state.
    /// </summary>
    public void FireAllPropertyChanged()
    {
      this.OnPropertyChanged(nameof(IsSelfCheckSupported));
      this.OnPropertyChanged(nameof(IsDataAvailable));
      this.OnPropertyChanged(nameof(LaunchSelfCheckCommand));
      this.OnPropertyChanged(nameof(ResultDescription));
      this.OnPropertyChanged(nameof(DiagnosticsAttemptedCount));
      this.OnPropertyChanged(nameof(ImageUri));
      this.OnPropertyChanged(nameof(OmniMicStatus));
      this.OnPropertyChanged(nameof(DirectionalMicStatus));
      this.OnPropertyChanged(nameof(CircuitStatus));
      this.OnPropertyChanged(nameof(ReceiverStatus));
    }

    public FittingSide Side
    {
      get;
      private set;
    }

    public bool IsSelfCheckSupported
    {
      get;
      private set;
    }

    public bool IsDataAvailable
    {
      get;
      private set;
    }

    public ICommand LaunchSelfCheckCommand
    {
      get;
      private set;
    }

    public string ResultDescription
    {
      get;
      private set;
    }

    public int DiagnosticsAttemptedCount
    {
      get;
      private set;
    }

    public string ImageUri
    {
      get;
      private set;
    }

    public SelfCheckStatus OmniMicStatus
    {
      get;
      private set;
    }

    public SelfCheckStatus DirectionalMicStatus
    {
      get;
      private set;
    }

    public SelfCheckStatus CircuitStatus
    {
      get;
      private set;
    }

    public SelfCheckStatus ReceiverStatus
    {
      get;
      private set;
    }
  }
}
