using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ProFit.OfficeSystem.PatientBase.Ui.Export
{
    /// <summary>
    /// Writes a list of objects as an Excel workbook: one header row with the column titles, then
    /// one row per object holding the properties that the column keys name.
    /// </summary>
    public static class CreateExcelFile
    {
        /// <summary>
        /// The keys of <paramref name="columns"/> are property names of <typeparamref name="T"/>,
        /// its values the header texts; a property the type lacks gives an empty cell.
        /// </summary>
        public static void CreateExcelDocument<T>(List<T> list, Stream stream, Dictionary<string, string> columns)
        {
            using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);
                workbookPart.Workbook.AppendChild(new Sheets()).AppendChild(new Sheet
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = typeof(T).Name
                });

                var header = new Row();
                foreach (var title in columns.Values)
                {
                    header.AppendChild(TextCell(title));
                }
                sheetData.AppendChild(header);

                foreach (var item in list)
                {
                    var row = new Row();
                    foreach (var key in columns.Keys)
                    {
                        var property = item?.GetType().GetProperty(key);
                        var value = property?.GetValue(item);
                        row.AppendChild(TextCell(value == null ? string.Empty : System.Convert.ToString(value, CultureInfo.CurrentCulture)));
                    }
                    sheetData.AppendChild(row);
                }

                workbookPart.Workbook.Save();
            }
        }

        private static Cell TextCell(string text)
        {
            return new Cell
            {
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new Text(text))
            };
        }
    }
}
