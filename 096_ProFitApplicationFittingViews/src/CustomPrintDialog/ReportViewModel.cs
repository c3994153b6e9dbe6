/*
 * Describes one selectable report in the print dialog, with its label, image, flags, report type
 * and option list. Every assignment to IsSelected is forwarded to the parent PrintViewModel, so
 * the parent can react to selection changes.
 */
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
    public class ReportViewModel : PropertyChangedViewModel
    {
        private bool _isSelected;
        /// <summary>
        /// The parent is called from the IsSelected setter, so it must be non-null before
        /// IsSelected is assigned, or that call throws.
        /// </summary>
        private readonly PrintViewModel _printViewModel;

        public ReportViewModel(
                string displayName,
                ReportOptionsBase options,
                string imageSource,
                bool isSupported,
                bool isEnabled,
                Report reportType,
                PrintViewModel parentVM
            )
        {
            DisplayName = displayName;
            ReportOptions = options;
            // A null options object gives an empty Options collection, so bindings and loops need
            // no null check. ReportOptions still keeps the null.
            Options = options?.Options ?? System.Array.Empty<ReportOption>();
            ImageSource = imageSource;
            IsSupported = isSupported;
            IsEnabled = isEnabled;
            ReportType = reportType;
            _printViewModel = parentVM;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetProperty(ref _isSelected, value, nameof(IsSelected));
                // Runs after the notification, even when the assigned value equals the current
                // one.
                _printViewModel.OnSelectedReportChanged();
            }
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public ReportOptionsBase ReportOptions
        {
            get;
        }

        public IReadOnlyCollection<ReportOption> Options
        {
            get;
            private set;
        }

        public string ImageSource
        {
            get;
            private set;
        }

        public bool IsSupported
        {
            get;
            private set;
        }

        public bool IsEnabled
        {
            get;
            private set;
        }

        public Report ReportType
        {
            get;
            private set;
        }
    }
}
