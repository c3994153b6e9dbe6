/*
 * Represents one selectable trial length. Its display text shows the length, a translated day
 * label and the trial's end date, which is the start date plus that many days, formatted dd MMM
 * yyyy.
 */
using System;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;

namespace ProFit.Application.GlobalViews.Cloud.InvitePatient;

public class TrialPeriodItemViewModel : PropertyChangedViewModel
{
    private DateTime _trialPeriodStartDate;

    public TrialPeriodItemViewModel(int trialPeriodLengthInDays)
    {
        TrialPeriodLengthInDays = trialPeriodLengthInDays;
    }

    public DateTime TrialPeriodStartDate
    {
        get => _trialPeriodStartDate;
        set
        {
            // The end date depends on the start, so DisplayText is re-raised only when the start
            // actually changes.
            if (SetProperty(ref _trialPeriodStartDate, value))
            {
                OnPropertyChanged(nameof(DisplayText));
            }
        }
    }

    public int TrialPeriodLengthInDays { get; }

    public string DisplayText => $@"{TrialPeriodLengthInDays} {UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringTrialPeriodLengthDays)}: {TrialPeriodStartDate.AddDays(TrialPeriodLengthInDays):dd MMM yyyy}";
}
