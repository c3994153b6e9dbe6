/*
 * Multi-value converter that decides whether a patient row can be linked. The first bound value is
 * the candidate and the second is the selected patient. The result is Visible when the candidate
 * has neither children nor a parent and, if a selected patient is bound, has a different ID. Any
 * other input gives Collapsed, including a number of values other than two or a candidate that is
 * not a patient.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    public class PatientLinkableToVisiblityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var convertedValue = Visibility.Collapsed;
            //if association mode, the childPatient and the current selected patient have no children or parents
            if (values != null && values.Length == 2)
            {
                var potentialChild = values[0] as IPatientBasePatient;
                var selectedPatient = values[1] as IPatientBasePatient;

                if (potentialChild != null && selectedPatient != null)
                {
                    if (!potentialChild.HasChildren && !potentialChild.HasParent && potentialChild.ID != selectedPatient.ID)
                    {
                        convertedValue = Visibility.Visible;
                    }
                }
                else if (potentialChild != null)
                {
                    if (!potentialChild.HasChildren && !potentialChild.HasParent)
                    {
                        convertedValue = Visibility.Visible;
                    }
                }
            }
            return convertedValue;
        }

        public  object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }   
}
