/*
 * Code-behind for the generic Device Guide table control; the constructor only loads its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable
{
    public partial class GenericTable : UserControl
    {
        public GenericTable()
        {
            InitializeComponent();
        }
    }
}
