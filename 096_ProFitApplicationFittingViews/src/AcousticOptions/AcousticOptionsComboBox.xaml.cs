/*
 * Code-behind for a WPF user control that only declares dependency properties for its XAML to bind
 * to. They cover the control's fitting sides, label and text, tooltip text, option adjustment view
 * model, inner combo box UID suffix and width, and a flag for hiding when the adjustment is
 * disabled. The CLR properties wrap GetValue and SetValue, and the constructor only loads the
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    /// <summary>
    /// Interaction logic for AcousticOptionsComboBox.xaml
    /// </summary>
    public partial class AcousticOptionsComboBox : UserControl
    {
        /// <summary>
        /// Registered without metadata, so until set its value is the default of FittingSide. The
        /// registered name string must match the CLR property name for XAML bindings to resolve.
        /// </summary>
        public static readonly DependencyProperty ControlSideProperty = DependencyProperty.Register("ControlSide",
            typeof(FittingSide), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// Show label property
        /// </summary>
        public static readonly DependencyProperty ShowLabelProperty = DependencyProperty.Register("ShowLabel",
            typeof(bool), typeof(AcousticOptionsComboBox), new PropertyMetadata(true));

        /// <summary>
        /// Like the other properties registered without metadata, it defaults to the zero value of
        /// FittingSide.
        /// </summary>
        public static readonly DependencyProperty CrosTransmitterSideProperty = DependencyProperty.Register("CrosTransmitterSide",
            typeof(FittingSide), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// Defaults to the zero value of FittingSide until bound.
        /// </summary>
        public static readonly DependencyProperty CurrentSideProperty = DependencyProperty.Register("CurrentSide",
            typeof(FittingSide), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// A string property registered without a default, so it is null until set. The literal
        /// name must be renamed together with the Text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// InnerTooltipText
        /// </summary>
        public static readonly DependencyProperty InnerToolTipTextProperty = DependencyProperty.Register("InnerToolTipText",
            typeof(string), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// AcousticOptionsAdjustmentViewModel property
        /// </summary>
        public static readonly DependencyProperty AcousticOptionsAdjustmentViewModelProperty = DependencyProperty.Register("AcousticOptionsAdjustmentViewModel",
            typeof(IOptionAdjustmentViewModel), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// This parameter specifies the last part of the UID's for the inner combo box
        /// </summary>
        public static readonly DependencyProperty InnerComboUIDPartNameProperty = DependencyProperty.Register("InnerComboUIDPartName",
            typeof(string), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// This parameter specifies the width for the inner combo box
        /// </summary>
        public static readonly DependencyProperty InnerComboBoxWidthProperty = DependencyProperty.Register("InnerComboBoxWidth",
            typeof(int), typeof(AcousticOptionsComboBox));

        /// <summary>
        /// Hide the control if the adjustment is disabled
        /// </summary>
        public static readonly DependencyProperty HideOnAdjustmentDisabledProperty = DependencyProperty.Register(
            nameof(HideOnAdjustmentDisabled), typeof(bool), typeof(AcousticOptionsComboBox), new PropertyMetadata(true));

        /// <summary>
        /// Each dependency property is registered once in a static field, so it exists before any
        /// instance runs InitializeComponent.
        /// </summary>
        public AcousticOptionsComboBox()
        {
            // Loads the control's XAML content; without it the control shows nothing.
            InitializeComponent();
        }

        /// <see cref="ControlSideProperty"/>
        public FittingSide ControlSide
        {
            // WPF bindings and XAML set dependency properties through SetValue directly, so logic
            // added to these wrappers would be skipped in those cases.
            get { return (FittingSide)GetValue(ControlSideProperty); }
            set { SetValue(ControlSideProperty, value); }
        }

        /// <see cref="ShowLabelProperty"/>
        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        /// <see cref="CrosTransmitterSideProperty"/>
        public FittingSide CrosTransmitterSide
        {
            get { return (FittingSide)GetValue(CrosTransmitterSideProperty); }
            set { SetValue(CrosTransmitterSideProperty, value); }
        }

        /// <see cref="CurrentSideProperty"/>
        public FittingSide CurrentSide
        {
            get { return (FittingSide)GetValue(CurrentSideProperty); }
            set { SetValue(CurrentSideProperty, value); }
        }

        /// <see cref="TextProperty"/>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <see cref="InnerToolTipTextProperty"/>
        public string InnerToolTipText
        {
            get { return (string)GetValue(InnerToolTipTextProperty); }
            set { SetValue(InnerToolTipTextProperty, value); }
        }

        /// <see cref="AcousticOptionsAdjustmentViewModelProperty"/>
        public IOptionAdjustmentViewModel AcousticOptionsAdjustmentViewModel
        {
            // Null until a view model is bound.
            get { return (IOptionAdjustmentViewModel)GetValue(AcousticOptionsAdjustmentViewModelProperty); }
            set { SetValue(AcousticOptionsAdjustmentViewModelProperty, value); }
        }

        /// <see cref="InnerComboUIDPartNameProperty"/>
        public string InnerComboUIDPartName
        {
            // Null until set.
            get { return (string)GetValue(InnerComboUIDPartNameProperty); }
            set { SetValue(InnerComboUIDPartNameProperty, value); }
        }

        /// <see cref="InnerComboBoxWidthProperty"/>
        public int InnerComboBoxWidth
        {
            // Without registered metadata this is 0 until set.
            get { return (int)GetValue(InnerComboBoxWidthProperty); }
            set { SetValue(InnerComboBoxWidthProperty, value); }
        }

        /// <see cref="HideOnAdjustmentDisabledProperty"/>
        public bool HideOnAdjustmentDisabled
        {
            // Defaults to true through its PropertyMetadata, like ShowLabel.
            get { return (bool)GetValue(HideOnAdjustmentDisabledProperty); }
            set { SetValue(HideOnAdjustmentDisabledProperty, value); }
        }
    }
}
