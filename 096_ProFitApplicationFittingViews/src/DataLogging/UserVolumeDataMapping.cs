namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Derived storage specific for UserVolumeData
    /// </summary>
    public class UserVolumeDataMapping : DataLoggingMeasuredObjectMapping<UserVolumeData>
    {
        /// <summary>
        /// Null is passed as the third argument to the base class.
        /// </summary>
        public UserVolumeDataMapping(UserVolumeData leftVolumeData, UserVolumeData rightVolumeData) : base(leftVolumeData, rightVolumeData, null)
        {
        }

        public override bool IsAvailable => this.LeftMeasurementIsAvailable || this.RightMeasurementIsAvailable;
        
        /// <summary>
        /// A measurement counts as available only when its volume control type is not None, and not
        /// merely when it exists.
        /// </summary>
        public bool LeftMeasurementIsAvailable => LeftMeasurement.IsAvailable && (this.LeftMeasurement.Value.CurrentVolumeControlType != DataLogVolumeControlType.None);

        public bool RightMeasurementIsAvailable => RightMeasurement.IsAvailable && (this.RightMeasurement.Value.CurrentVolumeControlType != DataLogVolumeControlType.None);

        /// <summary>
        /// This is just a flag to determine whehter or not when the properties are bound to
        /// some view that they show the same data or two different ranges.
        /// </summary>
        public bool ShowSingleSelectionRange => LeftMeasurementIsAvailable && !RightMeasurementIsAvailable ||
                                                 !this.LeftMeasurementIsAvailable && this.RightMeasurementIsAvailable ||
                                                 this.LeftMeasurementIsAvailable && RightMeasurementIsAvailable && LeftMeasurement.Value.FormattedSelectionRange ==
                                                 RightMeasurement.Value.FormattedSelectionRange;

        /// <summary>
        /// This is just a convienence property that can be bound to a single selection range.
        /// </summary>
        public string SingleSelectionRange => !LeftMeasurementIsAvailable ? RightMeasurement.Value?.FormattedSelectionRange : LeftMeasurement.Value?.FormattedSelectionRange;

        public void Refresh(int? presetIndex)
        {
            if (LeftMeasurement.IsAvailable)
            {
                // Each side is refreshed only if it exists, so a one-sided fitting does not
                // dereference a missing measurement.
                LeftMeasurement.Value.Refresh(presetIndex);
            }
            if (RightMeasurement.IsAvailable)
            {
                RightMeasurement.Value.Refresh(presetIndex);
            }

            // These are raised after both refreshes, because the availability flags and range
            // strings depend on the refreshed control types.
            OnPropertyChanged(nameof(LeftMeasurementIsAvailable));
            OnPropertyChanged(nameof(RightMeasurementIsAvailable));
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(ShowSingleSelectionRange));
            OnPropertyChanged(nameof(SingleSelectionRange));
        }
    }
}
