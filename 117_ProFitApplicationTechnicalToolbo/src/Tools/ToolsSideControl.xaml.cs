using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox.Tools
{
    /// <summary>
    /// Defines the view for each of the sides of the tools control
    /// </summary>
    [SuppressMessage("Design", "CA1515:Consider making public types internal", Justification = "Have to be public to comply with PAX1!")]
    public partial class ToolsSideControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsSideControl"/> class
        /// </summary>
        public ToolsSideControl()
        {
            // Loads the XAML, which creates the named list and columns that the header-click
            // handler compares against.
            InitializeComponent();
        }

        /// <summary>
        /// Method which handles the column header collection when clicked, to allow sorting by column
        /// </summary>
        /// <param name="sender">The object that triggered the event</param>
        /// <param name="e">The event args to accompany the event</param>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Only header clicks are handled; clicks on other parts of the list are ignored.
            if (e.OriginalSource is GridViewColumnHeader columnHeader)
            {
                // Create a sort DB to use and calculate the direction to apply the sort
                SortDescriptionCollection collection = FilesListView.Items.SortDescriptions;

                // Work out whether we want to sort by file ID, name or neither
                bool? sortType = null;
                GridViewColumn clickedColumn = columnHeader.Column;
                // true sorts by file id, false by name, and null means the header belongs to
                // neither column, so no sort is applied.
                if (clickedColumn == IdColumn)
                {
                    sortType = true;
                }
                else if (clickedColumn == NameColumn)
                {
                    sortType = false;
                }

                if (sortType != null)
                {
                    // Work out the direction to sort and apply it
                    ListSortDirection direction = ListSortDirection.Ascending;
                    // The first click sorts ascending; each later click flips the direction of the
                    // current first sort, even when a different column is clicked.
                    if (collection.Count > 0)
                    {
                        // ListSortDirection has the values Ascending=0 and Descending=1, so (d +
                        // 1) % 2 toggles between them.
                        direction = (ListSortDirection)(((int)collection[0].Direction + 1) % 2);
                        collection.Clear(); // can't add to collection without it
                    }
                    string primarySortType = (bool)sortType ? "FileId" : "Name";
                    string secondarySortType = (bool)sortType ? "Name" : "FileId";
                    // The other column is added as a secondary key in the same direction so that
                    // equal primary values keep a stable order.
                    collection.Add(new SortDescription(primarySortType, direction));
                    collection.Add(new SortDescription(secondarySortType, direction));
                }
            }
        }
    }
}
