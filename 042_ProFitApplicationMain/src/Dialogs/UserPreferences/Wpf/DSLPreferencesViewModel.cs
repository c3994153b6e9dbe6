/*
 * Backs a preferences dialog where the user picks a transducer type, turns auditory brainstem
 * response (ABR) on or off, chooses normalized or estimated hearing loss, and edits a left/right
 * table of per-frequency conversion values. All state is read from and written to a
 * DSLv5UserPreferencesFacade created in the constructor. Table cells write into the facade as soon
 * as they are edited, while the transducer type and the hearing-loss flag are written only when OK
 * runs UpdateFacade. ABR is not stored as its own flag. Instead, ABR on a left or right headphone
 * is saved as the matching dummy headphone type, which the combo never lists, and that type is
 * unfolded back into headphone plus ABR on load.
 */
namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf;

using PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Controls.WPF;

/// <summary>
/// ViewModel for the Transducer Type to dBnHL Conversion UI
/// </summary>
public class DSLPreferencesViewModel : PropertyChangedViewModel
{
    /// <summary>
    /// The table getters read from this facade and the setters write into it at once, so OK and
    /// Cancel only tell the facade to accept or reject the conversion changes it already holds.
    /// </summary>
    private readonly DSLv5UserPreferencesFacade _preferencesFacade;
    private readonly IWPFDialog _wpfDialog;
    /// <summary>
    /// Maps each facade property to its descriptor by name, so UpdateTableProperty can set any
    /// conversion cell from the nameof string passed by a cell setter.
    /// </summary>
    private readonly IReadOnlyDictionary<string, PropertyDescriptor> _preferencesProperties;
    private readonly List<AudiometryItem> _audiometryOptions = new List<AudiometryItem>();
    private AudiometryItem _selectedAudiometryOption;
    private bool _auditoryBrainstemResponseSelected;
    private bool _auditoryBrainstemResponseEnabled;
    private bool _applyChangesBinaurally;

    /// <summary>
    /// One flag backs both radio choices, and EstimatedHearingLossSelected is its negation.
    /// </summary>
    private bool _normalizedHearingLossSelected;

    private DelegateCommand _okCommand;
    private DelegateCommand _cancelCommand;

    /// <summary>
    /// A name entry in the transducer options that starts with this prefix is a translation key,
    /// not display text.
    /// </summary>
    private const string CatPrefix = "PFS_UI_Shell_UserPreferencesXML_";

    public DSLPreferencesViewModel(IWPFDialog dialog)
    {
        _wpfDialog = dialog;
        OKCommand = new DelegateCommand(ExecuteOKCommand);
        CancelCommand = new DelegateCommand(ExecuteCancelCommand);
        _preferencesFacade = new DSLv5UserPreferencesFacade();
        // Assigned to the field directly, so the setter's write-back to the facade and its change
        // notification are both skipped during construction.
        _applyChangesBinaurally = _preferencesFacade.ApplyConversionBinaurally;
        _preferencesProperties = TypeDescriptor.GetProperties(_preferencesFacade)
                                               .Cast<PropertyDescriptor>()
                                               .ToDictionary(pr => pr.Name);
        // Must run before InitializeTransducerType, which picks the selection with First and would
        // throw InvalidOperationException if no loaded option matched.
        LoadAudiometryCombo();
        InitializeTransducerType();
    }

    public IEnumerable<AudiometryItem> AudiometryOptions => _audiometryOptions;

    public AudiometryItem SelectedAudiometryOption
    {
        get { return _selectedAudiometryOption; }
        set
        {
            if (SetProperty(ref _selectedAudiometryOption, value))
            {
                // Left and right headphones enable the ABR checkbox. Any other transducer clears
                // and disables it, and clearing it forces normalized hearing loss on through that
                // setter.
                var transducerType = value.Key;
                switch (transducerType)
                {
                    case DslioManagedWrapper.TransducerType.HEADPHONE_LEFT:
                    case DslioManagedWrapper.TransducerType.HEADPHONE_RIGHT:
                        AuditoryBrainstemResponseEnabled = true;
                        break;
                    default:
                        // Auditory brainstem response is not available for the other transducers.
                        AuditoryBrainstemResponseSelected = false;
                        AuditoryBrainstemResponseEnabled = false;
                        break;
                }

                // TableEnabled depends on the ABR selection, which the default branch may have
                // just changed.
                OnPropertyChanged(nameof(TableEnabled));
            }
        }
    }

    public bool AuditoryBrainstemResponseSelected
    {
        get { return _auditoryBrainstemResponseSelected; }
        set
        {
            if (SetProperty(ref _auditoryBrainstemResponseSelected, value))
            {
                // Turning ABR off forces normalized hearing loss. Turning it on keeps whichever
                // hearing-loss choice was already set. For example, switching from HEADPHONE_LEFT
                // to another transducer clears ABR, sets normalized true and refreshes the table.
                if (value == false)
                {
                    NormalizedHearingLossSelected = true;
                }

                // Raised even when NormalizedHearingLossSelected was already true and its own
                // setter reported no change.
                OnPropertyChanged(nameof(NormalizedHearingLossSelected));
                OnPropertyChanged(nameof(EstimatedHearingLossSelected));
                OnPropertyChanged(nameof(TableEnabled));
            }
        }
    }

    public bool AuditoryBrainstemResponseEnabled
    {
        get { return _auditoryBrainstemResponseEnabled; }
        set
        {
            if (SetProperty(ref _auditoryBrainstemResponseEnabled, value))
            {
                OnPropertyChanged(nameof(NormalizedHearingLossSelected));
                OnPropertyChanged(nameof(EstimatedHearingLossSelected));
            }
        }
    }

    public bool ApplyChangesBinaurally
    {
        get { return _applyChangesBinaurally; }
        set
        {
            // Written to the facade right away, not deferred to UpdateFacade.
            if (SetProperty(ref _applyChangesBinaurally, value))
            {
                _preferencesFacade.ApplyConversionBinaurally = value;
            }
        }
    }

    public bool NormalizedHearingLossSelected
    {
        get => _normalizedHearingLossSelected;
        set
        {
            // Every cell getter depends on this flag, so a change refreshes all twenty cells as
            // well as the estimated radio and TableEnabled.
            if (SetProperty(ref _normalizedHearingLossSelected, value))
            {
                OnPropertyChanged(nameof(EstimatedHearingLossSelected));
                RefreshTable();
                RaisePropertyChanged(nameof(TableEnabled));
            }
        }
    }

    public bool EstimatedHearingLossSelected
    {
        get => !_normalizedHearingLossSelected;
        set
        {
            // Routed through the normalized setter so that all notifications come from one place.
            NormalizedHearingLossSelected = !value;
        }
    }
    
    /// <summary>
    /// In estimated mode each cell shows an empty string. Otherwise it shows the facade's stored
    /// string. Each setter passes its own name, the name of the same frequency on the other side,
    /// and the facade property to write.
    /// </summary>
    public string Right250
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight250;
        set => UpdateTableProperty(nameof(Right250), nameof(Left250), value, nameof(_preferencesFacade.nHLeHLConversionRight250));
    }

    public string Right500
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight500;
        set => UpdateTableProperty(nameof(Right500), nameof(Left500), value, nameof(_preferencesFacade.nHLeHLConversionRight500));
    }

    public string Right750
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight750;
        set => UpdateTableProperty(nameof(Right750), nameof(Left750), value, nameof(_preferencesFacade.nHLeHLConversionRight750));
    }

    public string Right1k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight1K;
        set => UpdateTableProperty(nameof(Right1k), nameof(Left1k), value, nameof(_preferencesFacade.nHLeHLConversionRight1K));
    }

    public string Right1_5k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight1K5;
        set => UpdateTableProperty(nameof(Right1_5k), nameof(Left1_5k), value, nameof(_preferencesFacade.nHLeHLConversionRight1K5));
    }

    public string Right2k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight2K;
        set => UpdateTableProperty(nameof(Right2k), nameof(Left2k), value, nameof(_preferencesFacade.nHLeHLConversionRight2K));
    }

    public string Right3k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight3K;
        set => UpdateTableProperty(nameof(Right3k), nameof(Left3k), value, nameof(_preferencesFacade.nHLeHLConversionRight3K));
    }

    public string Right4k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight4K;
        set => UpdateTableProperty(nameof(Right4k), nameof(Left4k), value, nameof(_preferencesFacade.nHLeHLConversionRight4K));
    }

    public string Right6k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight6K;
        set => UpdateTableProperty(nameof(Right6k), nameof(Left6k), value, nameof(_preferencesFacade.nHLeHLConversionRight6K));
    }

    public string Right8k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionRight8K;
        set => UpdateTableProperty(nameof(Right8k), nameof(Left8k), value, nameof(_preferencesFacade.nHLeHLConversionRight8K));
    }


    public string Left250
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft250;
        set => UpdateTableProperty(nameof(Left250), nameof(Right250), value, nameof(_preferencesFacade.nHLeHLConversionLeft250));
    }

    public string Left500
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft500;
        set => UpdateTableProperty(nameof(Left500), nameof(Right500), value, nameof(_preferencesFacade.nHLeHLConversionLeft500));
    }

    public string Left750
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft750;
        set => UpdateTableProperty(nameof(Left750), nameof(Right750), value, nameof(_preferencesFacade.nHLeHLConversionLeft750));
    }

    public string Left1k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft1K;
        set => UpdateTableProperty(nameof(Left1k), nameof(Right1k), value, nameof(_preferencesFacade.nHLeHLConversionLeft1K));
    }

    public string Left1_5k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft1K5;
        set => UpdateTableProperty(nameof(Left1_5k), nameof(Right1_5k), value, nameof(_preferencesFacade.nHLeHLConversionLeft1K5));
    }

    public string Left2k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft2K;
    set => UpdateTableProperty(nameof(Left2k), nameof(Right2k), value, nameof(_preferencesFacade.nHLeHLConversionLeft2K));
    }

    public string Left3k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft3K;
        set => UpdateTableProperty(nameof(Left3k), nameof(Right3k), value, nameof(_preferencesFacade.nHLeHLConversionLeft3K));
    }

    public string Left4k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft4K;
        set => UpdateTableProperty(nameof(Left4k), nameof(Right4k), value, nameof(_preferencesFacade.nHLeHLConversionLeft4K));
    }

    public string Left6k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft6K;
        set => UpdateTableProperty(nameof(Left6k), nameof(Right6k), value, nameof(_preferencesFacade.nHLeHLConversionLeft6K));
    }

    public string Left8k
    {
        get => EstimatedHearingLossSelected ? string.Empty : _preferencesFacade.nHLeHLConversionLeft8K;
        set => UpdateTableProperty(nameof(Left8k), nameof(Right8k), value, nameof(_preferencesFacade.nHLeHLConversionLeft8K));
    }

    /// <summary>
    /// Accepts only a blank value or a value that int.TryParse reads as an integer under the
    /// invariant culture, such as "-5" or " 12 ". Any other input, such as "5a", is dropped without
    /// writing or raising a notification. An accepted value is stored as the raw string, not the
    /// parsed number.
    /// </summary>
    private void UpdateTableProperty(string property, string otherSideProperty, string value, string facadeProperty)
    {
        if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
        {
            _preferencesProperties[facadeProperty].SetValue(_preferencesFacade, value);
            RaisePropertyChanged(property);

            // Only one facade property is written here. The other side's cell shows a new value
            // after this notification only if its facade getter reflects the change.
            if (ApplyChangesBinaurally)
            {
                RaisePropertyChanged(otherSideProperty);
            }
        }
    }

    /// <summary>
    /// Notifies every cell, so bindings re-read them through getters that now blank or show facade
    /// values.
    /// </summary>
    private void RefreshTable()
    {
        OnPropertyChanged(nameof(Right250));
        OnPropertyChanged(nameof(Right500));
        OnPropertyChanged(nameof(Right750));
        OnPropertyChanged(nameof(Right1k));
        OnPropertyChanged(nameof(Right1_5k));
        OnPropertyChanged(nameof(Right2k));
        OnPropertyChanged(nameof(Right3k));
        OnPropertyChanged(nameof(Right4k));
        OnPropertyChanged(nameof(Right6k));
        OnPropertyChanged(nameof(Right8k));

        OnPropertyChanged(nameof(Left250));
        OnPropertyChanged(nameof(Left500));
        OnPropertyChanged(nameof(Left750));
        OnPropertyChanged(nameof(Left1k));
        OnPropertyChanged(nameof(Left1_5k));
        OnPropertyChanged(nameof(Left2k));
        OnPropertyChanged(nameof(Left3k));
        OnPropertyChanged(nameof(Left4k));
        OnPropertyChanged(nameof(Left6k));
        OnPropertyChanged(nameof(Left8k));
    }

    /// <summary>
    /// Editable only when ABR and normalized hearing loss are both selected. ABR is forced off for
    /// non-headphone transducers, so in practice the table is editable only with a headphone
    /// selected.
    /// </summary>
    public bool TableEnabled => NormalizedHearingLossSelected && AuditoryBrainstemResponseSelected;

    public DelegateCommand OKCommand
    {
        get => _okCommand;
        set => SetProperty(ref _okCommand, value);
    }

    public DelegateCommand CancelCommand
    {
        get => _cancelCommand;
        set => SetProperty(ref _cancelCommand, value);
    }

    private void ExecuteCancelCommand(object obj)
    {
        // UpdateFacade is not called, so the transducer and hearing-loss choices made in the
        // dialog are never written to the facade.
        _preferencesFacade.RejectnHLeHLConversionChanges();
        Close();
    }

    private void ExecuteOKCommand(object obj)
    {
        // Runs before validation, so the transducer type and nHL flag are written to the facade
        // even when validation then fails and the dialog stays open.
        UpdateFacade();
        // If either side is invalid, an error box is shown and the method returns without
        // accepting changes or closing.
        if (!_preferencesFacade.GetIsRightConversionValid() || !_preferencesFacade.GetIsLeftConversionValid())
        {
            SimpleCustomWpfMessageBox.Show(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PFS_UI_Shell_dBHLConversionInvalidData),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PFS_UI_Shell_UserPreferencesDialog_OkCaption),
                MessageBoxButtons.OK,
                CustomMessageBoxIcon.Error);
            return;
        }
        // Changes are accepted only when the facade reports itself dirty. Either way the dialog
        // then closes.
        if (_preferencesFacade.IsDirty())
        {
            _preferencesFacade.AcceptnHLeHLConversionChanges();
        }
        Close();
    }

    private void Close()
    {
        // With a null dialog, OK and Cancel still update the facade but nothing closes.
        _wpfDialog?.PerformClose();
    }

    private void LoadAudiometryCombo()
    {
        foreach (DataRow row in _preferencesFacade.TransducerTypeOptions.Rows)
        {
            // The key is read from the row's "value" column. int.Parse throws on a value that is
            // not numeric.
            int key = int.Parse(row["value"].ToString(), CultureInfo.InvariantCulture.NumberFormat);

            // The dummy headphone entries are not offered in the User Preferences dialog.
            if (key == (int)DslioManagedWrapper.TransducerType.DUMMY_HEADPHONE_LEFT || key == (int)DslioManagedWrapper.TransducerType.DUMMY_HEADPHONE_RIGHT)
            {
                continue;
            }

            string name = row["name"].ToString();
            // Names that carry the prefix are swapped for their translation, and a null
            // translation leaves the raw name in place. The translation is written back into the
            // facade's DataTable row, which is why the name is read again below.
            if (name.StartsWith(CatPrefix))
            {
                string tmp = UITranslator.GetString(name);
                //if we don't get a resource for this, revert to entry as found in the Xml file
                if (tmp != null)
                {
                    row["name"] = tmp;
                }
            }

            name = row["name"].ToString();
            _audiometryOptions.Add(new AudiometryItem(name, (DslioManagedWrapper.TransducerType)key));
        }
    }

    private void InitializeTransducerType()
    {
        // A stored dummy headphone type cannot be selected because the combo omits it. It maps to
        // the real headphone with ABR on, so DUMMY_HEADPHONE_RIGHT becomes HEADPHONE_RIGHT with
        // the checkbox checked.
        var selected = _preferencesFacade.TransducerTypeEnum;
        var abr = false;
        if (selected == DslioManagedWrapper.TransducerType.DUMMY_HEADPHONE_LEFT)
        {
            selected = DslioManagedWrapper.TransducerType.HEADPHONE_LEFT;
            abr = true;
        }
        else if (selected == DslioManagedWrapper.TransducerType.DUMMY_HEADPHONE_RIGHT)
        {
            selected = DslioManagedWrapper.TransducerType.HEADPHONE_RIGHT;
            abr = true;
        }

        // The order matters. Selecting a non-headphone option clears ABR and forces normalized on,
        // and the two assignments after it then restore the stored ABR and nHL values over those
        // side effects.
        SelectedAudiometryOption = AudiometryOptions.First(x => x.Key == selected);
        AuditoryBrainstemResponseSelected = abr;
        NormalizedHearingLossSelected = _preferencesFacade.ABR_Use_nHL;
    }

    private void UpdateFacade()
    {
        var transducerType = SelectedAudiometryOption.Key;
        // The reverse of InitializeTransducerType: with ABR checked, HEADPHONE_LEFT is saved as
        // DUMMY_HEADPHONE_LEFT and HEADPHONE_RIGHT as DUMMY_HEADPHONE_RIGHT, while other types are
        // saved unchanged.
        if (AuditoryBrainstemResponseSelected)
        {
            if (transducerType == DslioManagedWrapper.TransducerType.HEADPHONE_LEFT)
            {
                transducerType = DslioManagedWrapper.TransducerType.DUMMY_HEADPHONE_LEFT;
            }
            else if (transducerType == DslioManagedWrapper.TransducerType.HEADPHONE_RIGHT)
            {
                transducerType = DslioManagedWrapper.TransducerType.DUMMY_HEADPHONE_RIGHT;
            }
        }

        _preferencesFacade.TransducerTypeEnum = transducerType;
        _preferencesFacade.ABR_Use_nHL = NormalizedHearingLossSelected;
    }
}

/// <summary>
/// Represent an Audiometry Combo option
/// </summary>
public struct AudiometryItem
{
    /// <summary>
    /// Gets the item's text.
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// Gets the item's key.
    /// </summary>
    public DslioManagedWrapper.TransducerType Key { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AudiometryItem"/> struct.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="key">The key.</param>
    public AudiometryItem(string text, DslioManagedWrapper.TransducerType key)
    {
        Text = text;
        Key = key;
    }

    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // Returns Text so that a combo box shows the translated name when it falls back to
        // ToString for display.
        return Text;
    }
}
