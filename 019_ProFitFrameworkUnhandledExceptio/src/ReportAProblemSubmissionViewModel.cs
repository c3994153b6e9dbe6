/*
 * Wraps one stored submission for the previous-submissions table. Date and Time convert the UTC
 * stamp to local time and format it with the current culture. Description writes through to the
 * underlying model, so an edit made here is what Submit sends and what the close step saves.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Globalization;
using System.Windows;

namespace ProFit.Framework.UnhandledExceptions
{
    public class ReportAProblemSubmissionViewModel : PropertyChangedViewModel
    {
        private readonly ReportAProblemSubmissionModel _model;

        public ReportAProblemSubmissionViewModel(ReportAProblemSubmissionModel model)
        {
            _model = model;
        }

        public string RetrievalCode => _model.RetrievalCode;

        /// <summary>
        /// Day without a leading zero, abbreviated month name, four-digit year.
        /// </summary>
        public string Date => _model.SubmissionTimestampUtc.ToLocalTime().ToString("d MMM yyyy", CultureInfo.CurrentCulture);

        /// <summary>
        /// 12-hour clock with the culture's AM/PM designator; the hour has no leading zero.
        /// </summary>
        public string Time => _model.SubmissionTimestampUtc.ToLocalTime().ToString("h:mm tt", CultureInfo.CurrentCulture);

        public string Description
        {
            get => _model?.Description;
            set
            {
                // Raises PropertyChanged only when the value actually differs.
                if (_model.Description != value)
                {
                    _model.Description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }
    }
}
