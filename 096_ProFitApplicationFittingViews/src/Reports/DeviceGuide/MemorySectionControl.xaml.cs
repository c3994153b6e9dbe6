/*
 * Code-behind for a device-guide memory section control whose constructor only loads its XAML
 * content through InitializeComponent.
 */
using ProFit.Framework.Components.Exceptions;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public partial class MemorySectionControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// MemorySectionControl constructor
        /// </summary>
        public MemorySectionControl()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
