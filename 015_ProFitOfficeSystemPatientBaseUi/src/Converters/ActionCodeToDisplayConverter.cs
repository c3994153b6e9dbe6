/*
 * Turns an action code, an ItemRecordType value or its name as text, into a translated label. The
 * begin and end records of a fitting set share one label, as do those of a selection. Any other
 * input gets a fixed text.
 */
using ProFit.OfficeSystem.Interface;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui.Converters;

public class ActionCodeToDisplayConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The name is matched ignoring case, so "irt_audiogram" parses the same as the enum
        // member.
        if (Enum.TryParse(value.ToString(), true, out ItemRecordType actionCode))
        {
            if (actionCode == ItemRecordType.IRT_Audiogram)
            {
                return PatientBaseTranslator.GetString("PatientViewer_ActionType_Audiogram");
            }
            else if (actionCode == ItemRecordType.IRT_FittingSetBegin || actionCode == ItemRecordType.IRT_FittingSetEnd)
            {
                return PatientBaseTranslator.GetString("PatientViewer_ActionType_Fitting");
            }
            else if (actionCode == ItemRecordType.IRT_SelectionBegin || actionCode == ItemRecordType.IRT_SelectionEnd)
            {
                return PatientBaseTranslator.GetString("PatientViewer_ActionType_Selection");
            }
        }

        return "Action String";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
