/*
 * Represents a report option whose value is one choice from a list of key and label pairs, instead
 * of a checkbox state. The constructor passes false as the base check state. It keeps the supplied
 * list and selects the pair whose key equals the requested initial key. DataTrackingValue reports
 * the selected key's tracking string instead of the check state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
    public class ListReportOption<T> : ReportOption where T : IDataTrackingStringReporter
    {
        private KeyValuePair<T, string> _selectedChoice;

        public ListReportOption(
                string displayName,
                bool isSupported,
                bool isEnabled,
                ObservableCollection<KeyValuePair<T, string>> choices,
                T initialSelectedChoice,
                string dataTrackingName
            )
            : base(displayName, isSupported, isEnabled, false, dataTrackingName)
        {
            Choices = choices;

            if (choices.Any(x => x.Key.Equals(initialSelectedChoice)))
            {
                SelectedChoice = choices.First(x => x.Key.Equals(initialSelectedChoice));
            }
            else
            {
                // If no key matches, the first pair is selected; with an empty list the default
                // pair is selected, whose Key is default(T).
                SelectedChoice = choices.FirstOrDefault();
            }
        }

        public ObservableCollection<KeyValuePair<T, string>> Choices
        {
            get;
            set;
        }

        public KeyValuePair<T, string> SelectedChoice
        {
            get
            {
                return _selectedChoice;
            }

            set
            {
                // Raises change notification so bound selectors refresh when the choice is
                // replaced.
                SetProperty(ref _selectedChoice, value, nameof(SelectedChoice));
            }
        }

        public override string DataTrackingValue
        {
            get { return SelectedChoice.Key.DataTrackingString; }
        }
    }
}
