using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Resources;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

using static ProFitStringEnums.ProFitStringKeys;
using static ProFit.Framework.Utils.NGTranslationUtils;

namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    /// <summary>
    /// Provides methods to access the detected programmer's information to display on the UI.
    /// </summary>
    public class DetectedProgrammerViewModel : PropertyChangedViewModel
    {
        private bool _isSelected;

        public IProgrammerInformation ProgrammerInfo { get; }

        public event EventHandler SelectedChanged;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DetectedProgrammerViewModel"/> class.
        /// </summary>
        /// <param name="programmerInfo">
        /// An instance of <see cref="IProgrammerInformation"/> that holds a detected programer information.
        /// </param>
        /// <param name="isSelected">True if this programmer is already selected by the user, false otherwise.</param>
        public DetectedProgrammerViewModel(IProgrammerInformation programmerInfo, bool isSelected)
        {
            // A null argument is rejected here, before any of its members are read.
            ProgrammerInfo = programmerInfo.ThrowIfNull(nameof(programmerInfo));
            ProgrammerType = ProgrammerInfo.ProgrammerType;
            Name = ProgrammerInfo.DisplayName;
            SerialNumber = ProgrammerInfo.Programmer.Serial;
            IsWireless = programmerInfo.IsWireless;
            Port = programmerInfo.Port;
            IsSelected = isSelected;
        }

        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Gets the type of programmer that was detected.
        /// </summary>
        public ProgrammerType ProgrammerType { get; }

        /// <summary>
        /// Gets the type of programmer as string that was detected.
        /// </summary>
        public string ProgrammerTypeString => ProgrammerInfo.ProgrammerSubType;

        /// <summary>
        /// Gets a value indicating whether this instance is currently selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // An unusable programmer can never become selected. Setting true is quietly stored
                // as false.
                if (!AvailableForUse)
                {
                    value = false;
                }
                if (SetProperty(ref _isSelected, value))
                {
                    // SelectedChanged is raised only when the stored value actually changes, so
                    // repeated sets to the same value stay silent.
                    SelectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the name of the port this programmer was detected on.
        /// </summary>
        public string Port { get; }

        /// <summary>
        /// Gets the serial number of this programmer.
        /// </summary>
        public string SerialNumber { get; }
        public string SerialNumberFormatted
        {
            get
            {
                // Only the listed programmer types show a serial number. All others get an empty
                // string, so no label is shown.
                if (IsSerialNumberAvailable)
                {
                    var format = UITranslator.GetString(ProgrammerSelectionControl_ReceivedSerialNumber);
                    return string.Format(CultureInfo.CurrentCulture, format, SerialNumber);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of this programmer.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets a value indicating whether this programmer was detected wirelessly.
        /// </summary>
        public bool IsWireless { get; }

        /// <summary>
        /// Gets the tooltip text to be shown when the programmer is unavailable.
        /// </summary>
        public string UnavailableReason =>
            (AvailableForUse) ? null : GetDormerex2String(DORMEREX2StringKeys.ProgrammerIsUnsupported);

        /// <summary>
        /// Gets a value indicating whether this programmer is available for use.
        /// </summary>
        public bool AvailableForUse => (ProgrammerInfo as PhysicalProgrammerInformation)?.IsSupported ?? true;

        /// <summary>
        /// Gets a value indicating whether tooltip to show the firmware version should be shown.
        /// </summary>
        public bool ShowFirmwareToolTip => (FirmwareVersion != null);

        /// <summary>
        /// Gets the firmware version of the detected programmer formatted to show as the tooltip for the control.
        /// </summary>
        public string FirmwareVersion
        {
            // Null rather than empty when no firmware is known, since ShowFirmwareToolTip tests
            // for null. Example: a firmware value of "2.1" gives the translated label, a space,
            // then "2.1".
            get
            {
                if (!(ProgrammerInfo is PhysicalProgrammerInformation programmerInfo) ||
                    string.IsNullOrEmpty(programmerInfo.FirmwareVersion))
                {
                    return null;
                }

                return FormattableString.Invariant($"{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FirmwareVersion)} {programmerInfo.FirmwareVersion}");
            }
        }
        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Gets a value indicating whether the serial number is available for this programmer (this means it can be read or
        /// determined within the service layer).
        /// Note: We don't show the COM number (port name) because its currently not part of the programmer interface.
        /// Note: We don't want to show the serial number when detecting a programmer with an OEM Import.
        /// </summary>
        private bool IsSerialNumberAvailable =>
            ProgrammerType == ProgrammerType.NoahlinkWireless ||
            ProgrammerType == ProgrammerType.NoahlinkWireless2 ||
            ProgrammerType == ProgrammerType.NoahlinkWired ||
            ProgrammerType == ProgrammerType.Speedport ||
            ProgrammerType == ProgrammerType.HiPro;

        #endregion Private Methods
    }
}
