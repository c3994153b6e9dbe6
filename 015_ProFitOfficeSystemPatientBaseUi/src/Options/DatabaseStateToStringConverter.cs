/*
 * Turns a database status into the text shown for it in a one-way binding: the in-use and unknown
 * states get translated strings, not-in-use shows nothing, and the two error states show fixed
 * untranslated labels.
 */
using System;
using System.Windows.Data;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public class DatabaseStateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed DbStatus; null or another type makes this cast throw.
            var status = (DbStatus)value;
            return status switch
            {
                DbStatus.InUse => PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.PatientBaseSyncServiceStatusInUse),
                DbStatus.NotInUse => "",
                DbStatus.FileNotFound => "XML ERROR",
                DbStatus.DbError => "DB ERROR",
                _ => PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.PatientBaseSyncServiceStatusUnknown),
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
