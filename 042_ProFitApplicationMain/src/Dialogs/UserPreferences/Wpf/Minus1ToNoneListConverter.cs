using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Converts the collection of algorithm names from the
    /// backend to a collection of data on the front end even
    /// if the algorithm name is -1 and should be a "none" type.
    /// </summary>
    public class Minus1ToNoneListConverter : IValueConverter
    {
        #region public methods

        /// <summary>
        /// Reads the second column of each row and copies it into a new one-column table named
        /// name, keeping row order.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DataTable longList, shortList;

            longList = (DataTable)value;
            shortList = new DataTable();
            shortList.Columns.Add("name");
            foreach (DataRow row in longList.Rows)
                if (row.ItemArray[1].Equals("-1"))
                {
                    shortList.Rows.Add(new object[] { ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AgingEndWizardForm_NoneOption) });
                }
                else
                {
                    shortList.Rows.Add(new object[] { row.ItemArray[1] });
                }

            return shortList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion //public methods
    }
}
