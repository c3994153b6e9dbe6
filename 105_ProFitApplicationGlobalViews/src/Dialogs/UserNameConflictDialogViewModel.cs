/*
 * View model for the name conflict dialog. It compares each name in a left/right pair of device
 * client names with the target device client name to find the conflicting side. From that side,
 * the pair's supported side and the standard-device flag, it builds a translated message and a
 * details text. Each of the three commands stores a DialogResult, records the choice through
 * TrackData and raises CloseCommandExecuted. Closing the dialog and reading Result are left to the
 * subscriber. The inputs are fixed at construction, and Message and ConflictDetails are rebuilt on
 * every read.
 */
using ProFit.DataTracking;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Input;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Provides data and commands for the name conflict dialog.
    /// </summary>
    public class UserNameConflictDialogViewModel : PropertyChangedViewModel
    {
        #region Event

        /// <summary>
        /// Execute CancelCommand and ContinueCommand to close the dialog.
        /// </summary>
        public event EventHandler CloseCommandExecuted;

        #endregion

        #region Constructor

        /// <summary>
        /// Name conflict dialog view model constructor.
        /// </summary>
        /// <param name="officeSystemClientName">The office system client name.</param>
        /// <param name="targetDeviceClientName">The target device client name.</param>
        /// <param name="deviceClientNames">The audiogram's device client names.</param>
        /// <param name="isAnyDeviceStandard">Whether any device is a standard device.</param>
        public UserNameConflictDialogViewModel(string officeSystemClientName, string targetDeviceClientName,
            IPair<string> deviceClientNames, bool isAnyDeviceStandard)
        {
            OfficeSystemClientName = officeSystemClientName;
            TargetDeviceClientName = targetDeviceClientName;
            DeviceClientNames = deviceClientNames;
            HasStandardDevice = isAnyDeviceStandard;
        }

        #endregion

        #region Properties

        private string OfficeSystemClientName { get; }

        private string TargetDeviceClientName { get; }

        /// <summary>
        /// ConflictSide asks this pair for the sides whose name is non-empty and differs from
        /// TargetDeviceClientName, ignoring case under the current culture.
        /// </summary>
        private IPair<string> DeviceClientNames { get; }

        /// <summary>
        /// Gets whether the audiogram contains a standard device.
        /// </summary>
        public bool HasStandardDevice { get; }

        /// <summary>
        /// Gets the conflict side for the audiogram.
        /// </summary>
        public FittingSide ConflictSide => DeviceClientNames.GetTrueSide(name => !string.IsNullOrEmpty(name)
            && !TargetDeviceClientName.Equals(name, StringComparison.CurrentCultureIgnoreCase));

        /// <summary>
        /// Gets a user readable message about the conflict.
        /// </summary>
        public string Message
        {
            get
            {
                // Only when the pair supports both ears does the message distinguish a two-sided
                // conflict from a one-sided one; otherwise one generic message is used.
                // Throughout, HasStandardDevice picks between the AudiogramNameConflict and
                // DiffAudiogramConflict string families.
                if (DeviceClientNames.SupportedSide == FittingSide.Binaural)
                {
                    if (ConflictSide == FittingSide.Binaural)
                    {
                        return HasStandardDevice
                            ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramNameConflictSinsBinMsg)
                            : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DiffAudiogramConflictSinsBinMsg);
                    }

                    // For a one-sided conflict, the ear name is inserted into the format; any
                    // ConflictSide other than Right gets the left-ear text.
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        HasStandardDevice
                            ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramNameConflictSinsEarMsg)
                            : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DiffAudiogramConflictSinsEarMsg),
                        ConflictSide == FittingSide.Right
                            ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RightEar)
                            : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LeftEar));
                }

                return HasStandardDevice
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramNameConflictMsg)
                    : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DiffAudiogramConflictMsg);
            }
        }

        /// <summary>
        /// Gets ConflictDetails.
        /// </summary>
        public string ConflictDetails
        {
            get
            {
                // When ConflictSide is Undefined, no details are built and null is returned.
                if (ConflictSide == FittingSide.Undefined)
                {
                    return null;
                }

                var details = new StringBuilder();
                // The office system client line always comes first, followed by a blank line.
                details.AppendLine(string.Format(
                    CultureInfo.CurrentCulture,
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OfficeSystemClientDetailsStatement),
                    OfficeSystemClientName));
                details.AppendLine();

                if (ConflictSide == FittingSide.Binaural)
                {
                    // If both sides conflict but carry the same name, ignoring case, one audiogram
                    // line with the right name is enough. Otherwise one line per ear is written,
                    // right before left, separated by a blank line.
                    if (DeviceClientNames.Left.Equals(DeviceClientNames.Right, StringComparison.CurrentCultureIgnoreCase))
                    {
                        details.AppendLine(string.Format(
                            CultureInfo.CurrentCulture,
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramClientDetailsStatement),
                            DeviceClientNames.Right));
                    }
                    else
                    {
                        details.AppendLine(string.Format(
                            CultureInfo.CurrentCulture,
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramEarClientDetailsStatement),
                            DeviceClientNames.Right,
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RightEar)));
                        details.AppendLine();
                        details.AppendLine(string.Format(
                            CultureInfo.CurrentCulture,
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramEarClientDetailsStatement),
                            DeviceClientNames.Left,
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LeftEar)));
                    }
                }
                else
                {
                    // For a one-sided conflict, the pair's indexer picks the name of that side.
                    details.AppendLine(string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramTopLevelClientDetailsStatement),
                        DeviceClientNames[ConflictSide]));
                }

                // AppendLine ends every line with a newline, so the text ends with one. With
                // differing names, the text reads: office line, blank, right line, blank, left
                // line.
                return details.ToString();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first read and cached in its backing field, so bindings
        /// always get the same instance.
        /// </summary>
        private ICommand _cancelCommand;

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(obj =>
        {
            // Result is set before the close event is raised, so a handler of CloseCommandExecuted
            // can already read the choice.
            Result = DialogResult.Cancel;

            // The tracking label follows the button caption, which depends on HasStandardDevice:
            // "Cancel" for a standard device and "No" otherwise.
            TrackData.TrackNameConflictAction(ConflictSide, HasStandardDevice ? "Cancel" : "No");
            // Without a subscriber, nothing closes the dialog; Result is still set.
            CloseCommandExecuted?.Invoke(this, EventArgs.Empty);
        }));

        private ICommand _continueCommand;

        /// <summary>
        /// Gets the continue command.
        /// </summary>
        public ICommand ContinueCommand
        {
            get
            {
                return _continueCommand ?? (_continueCommand = new DelegateCommand(obj =>
                {
                    // Continue maps to DialogResult.No and reset maps to Yes, so callers must read
                    // Result with this mapping and not by the caption.
                    Result = DialogResult.No;

                    // The label is "Continue" for a standard device and "Yes" otherwise, matching
                    // the Cancel/No pairing above.
                    TrackData.TrackNameConflictAction(ConflictSide, HasStandardDevice ? "Continue" : "Yes");
                    CloseCommandExecuted?.Invoke(this, EventArgs.Empty);
                }));
            }
        }

        private ICommand _resetHearingAidCommand;

        /// <summary>
        /// Gets the reset hearing aid command.
        /// </summary>
        public ICommand ResetHearingAidCommand => _resetHearingAidCommand ?? (_resetHearingAidCommand = new DelegateCommand(obj =>
        {
            Result = DialogResult.Yes;

            // Reset is tracked with the same label whatever the device type.
            TrackData.TrackNameConflictAction(ConflictSide, "Reset");
            CloseCommandExecuted?.Invoke(this, EventArgs.Empty);
        }));

        /// <summary>
        /// Gets the name conflict dialog result.
        /// </summary>
        public DialogResult Result { get; private set; }

        #endregion
    }
}
