/*
 * Maps a database status to a Visibility using three settable values, so one converter type can
 * show or hide different elements. In-use and database-error both use OnInUse, not-in-use uses
 * OnNotInUse, and file-not-found or any other value falls to OnPending.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public class DatabaseStateToVisibilityConverter : IValueConverter
    {
        public Visibility OnInUse { get; set; }
        public Visibility OnPending { get; set; }
        public Visibility OnNotInUse { get; set; }

        /// <summary>
        /// By default only the in-use and error states are visible; for example FileNotFound gives
        /// Hidden.
        /// </summary>
        public DatabaseStateToVisibilityConverter()
        {
            OnInUse = Visibility.Visible;
            OnPending = Visibility.Hidden;
            OnNotInUse = Visibility.Hidden;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var status = (DbStatus)value;
            return status switch
            {
                DbStatus.InUse => OnInUse,
                DbStatus.NotInUse => OnNotInUse,
                DbStatus.DbError => OnInUse,
                _ => OnPending
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
