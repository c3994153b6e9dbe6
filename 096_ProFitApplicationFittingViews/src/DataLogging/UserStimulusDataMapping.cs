/*
 * Pairs the left and right stimulus data for display, treating a side as shown only when its
 * measurement exists, its tinnitus level control data log is enabled and its current memory uses
 * the stimulus. Refresh passes a preset index to each present side and then raises change
 * notifications for every derived property, so bindings read the new values.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
    public class UserStimulusDataMapping : DataLoggingMeasuredObjectMapping<UserStimulusData>
    {
        public UserStimulusDataMapping(UserStimulusData leftStimulusData, UserStimulusData rightStimulusData) : base(leftStimulusData, rightStimulusData, null)
        {
        }

        public override bool IsAvailable => LeftMeasurementIsAvailable || RightMeasurementIsAvailable;
        public bool LeftMeasurementIsAvailable => LeftMeasurement.IsAvailable && 
                                                  LeftMeasurement.Value.IsTinnitusLevelControlDataLogEnabled &&
                                                  LeftMeasurement.Value.IsCurrentMemorySetToTinnitus;
        public bool RightMeasurementIsAvailable => RightMeasurement.IsAvailable && 
                                                   RightMeasurement.Value.IsTinnitusLevelControlDataLogEnabled &&
                                                   RightMeasurement.Value.IsCurrentMemorySetToTinnitus;

        /// <summary>
        /// -1 marks a missing side, the same value UserStimulusData uses when it has no average
        /// step.
        /// </summary>
        public double LeftAverageValue => !LeftMeasurement.IsAvailable
            ? -1
            : LeftMeasurement.Value.AverageStep;
        public double RightAverageValue => !RightMeasurement.IsAvailable
            ? -1
            : RightMeasurement.Value.AverageStep;
        /// <summary>
        /// True when exactly one side is shown, or when both are shown with equal formatted ranges,
        /// so that a single range can stand for both.
        /// </summary>
        public bool ShowSingleSelectionRange => LeftMeasurementIsAvailable && !RightMeasurementIsAvailable || !LeftMeasurementIsAvailable && RightMeasurementIsAvailable || LeftMeasurementIsAvailable &&
                  RightMeasurementIsAvailable &&
                  LeftMeasurement.Value.FormattedSelectionRange ==
                  RightMeasurement.Value.FormattedSelectionRange;

        /// <summary>
        /// Left is preferred; the right range is used only when the left side is not shown.
        /// </summary>
        public string? SingleSelectionRange => LeftMeasurementIsAvailable ? LeftMeasurement.Value?.FormattedSelectionRange : RightMeasurement.Value?.FormattedSelectionRange;

        public void Refresh(int presetIndex)
        {
            if (LeftMeasurement.IsAvailable)
            {
                LeftMeasurement.Value.Refresh(presetIndex);
            }

            if (RightMeasurement.IsAvailable)
            {
                RightMeasurement.Value.Refresh(presetIndex);
            }

            // Notifications follow both refreshes so every derived value reads the updated side
            // data.
            OnPropertyChanged(nameof(LeftMeasurementIsAvailable));
            OnPropertyChanged(nameof(LeftAverageValue));
            OnPropertyChanged(nameof(RightMeasurementIsAvailable));
            OnPropertyChanged(nameof(RightAverageValue));
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(ShowSingleSelectionRange));
            OnPropertyChanged(nameof(SingleSelectionRange));
        }
    }
}
