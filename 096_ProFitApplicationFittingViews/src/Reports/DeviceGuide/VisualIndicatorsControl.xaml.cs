/*
 * Code-behind for a device-guide visual indicators control whose constructor only loads its XAML
 * content through InitializeComponent.
 */
using ProFit.Framework.Components.Exceptions;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public partial class VisualIndicatorsControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// VisualIndicatorsControl constructor
        /// </summary>
        public VisualIndicatorsControl()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
