/*
 * Maps a UserManagementMode value to one of the three Visibility values that are set in XAML
 * through OnInitial, OnAdd and OnEdit; any other mode gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui.UserManagement
{
    public class UserManagementModeToVisibilityConverter : IValueConverter
    {
        public Visibility OnInitial { get; set; }

        public Visibility OnAdd { get; set; }

        public Visibility OnEdit { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws on the unboxing cast rather than reaching the Collapsed default.
            if ((UserManagementMode)value == UserManagementMode.Add)
                return OnAdd;
            
            if ((UserManagementMode)value == UserManagementMode.Edit)
                return OnEdit;

            if ((UserManagementMode)value == UserManagementMode.Initial)
                return OnInitial;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
