/*
 * Wraps a LogEntry for display, reading severity, category and message straight from it and adding
 * a selection flag that raises change notification through SetProperty.
 */
using System;
using System.ComponentModel;
using PRINOZO.Common.Logging;

namespace ProFit.Application.TechnicalToolbox
{
    public class LogEntryViewModel : ViewModelBase
    {
        private bool _isSelected;
        private readonly LogEntry _logEntry;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public LogLevel Severity => _logEntry.Severity;
        /// <summary>
        /// Despite the name, the entry's timestamp is converted to local time.
        /// </summary>
        public DateTimeOffset UtcTimeStamp => _logEntry.UtcTimeStamp.ToLocalTime();
        public string Category => _logEntry.Category;
        public string Message => _logEntry.Message;

        public LogEntryViewModel(LogEntry logEntry)
        {
            _logEntry = logEntry;
        }
    }
}
