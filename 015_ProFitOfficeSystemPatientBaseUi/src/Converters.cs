/*
 * Three one-way WPF value converters turn a user flag or role into display text for
 * user-management lists: a dash when the condition fails, otherwise a translated label from
 * PatientBaseTranslator. None of them converts back, so bindings that use them must stay one-way.
 */
using System;
using System.Globalization;
using System.Text;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using System.Windows.Data;
using Zenrovio.PatientBase.Sync.Service.Interface;
using ProFit.OfficeSystem.PatientBase.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Shows the translated admin-role text for true and a dash for false. The value must be a
    /// boxed bool, because a null or any other type makes the cast throw.
    /// </summary>
    public class BoolToAdminStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return "-";
            }
            else
            {
                return PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.UserManagement_AdminRoleText);
            }
        }

        /// <summary>
        /// Throws because the displayed text cannot be turned back into a flag.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Same pattern as the admin converter, but true maps to the translated active-user text.
    /// </summary>
    public class BoolToActiveStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return "-";
            }
            else
            {
                return PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.UserManagement_User_Active);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Role-based variant. Only PatientBaseRole.Admin gives the admin text, and every other role
    /// value gives a dash, so new roles show a dash unless this check is widened.
    /// </summary>
    public class RoleToAdminStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((PatientBaseRole)value != PatientBaseRole.Admin)
            {
                return "-";
            }
            else
            {
                return PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.UserManagement_AdminRoleText);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

   
   
}
