/*
 * Code-behind for a device-guide user-controls section that exposes two boolean dependency
 * properties, ShowIndicatorSection and ShowUserControlDescriptionsSection, so XAML can set or bind
 * them. The constructor only loads the XAML content.
 */
using ProFit.Framework.Components.Exceptions;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public partial class UserControlsSectionControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Both are registered without metadata, so each defaults to false and has no change
        /// callback. Setting them only stores the value for bindings inside the control's XAML.
        /// </summary>
        public static readonly DependencyProperty ShowIndicatorSectionProperty =
            DependencyProperty.Register("ShowIndicatorSection", typeof(bool), typeof(UserControlsSectionControl));

        public static readonly DependencyProperty ShowUserControlDescriptionsSectionProperty =
            DependencyProperty.Register("ShowUserControlDescriptionsSection", typeof(bool), typeof(UserControlsSectionControl));

        #endregion

        #region Constructor

        /// <summary>
        /// UserControlsSectionControl constructor
        /// </summary>
        public UserControlsSectionControl()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Public Methods and Properties

        public bool ShowIndicatorSection
        {
            // The CLR wrappers only forward to GetValue and SetValue, because WPF bindings and
            // XAML setters go through the dependency property directly. Extra logic placed here
            // would not run for bound values.
            get => (bool)GetValue(ShowIndicatorSectionProperty);
            set => SetValue(ShowIndicatorSectionProperty, value);
        }

        public bool ShowUserControlDescriptionsSection
        {
            get => (bool)GetValue(ShowUserControlDescriptionsSectionProperty);
            set => SetValue(ShowUserControlDescriptionsSectionProperty, value);
        }

        #endregion Public Methods and Properties
    }
}
