using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System;

namespace ProFit.Controls.General.WPF
{
	/// <summary>
	/// Radio button control used for adjusting an option. Currently just displays a set of binary options
	/// which are associated with a model's CrosTransmitterSide property as reference.
	/// </summary>
	public partial class OptionRadioButtonUserControl : UserControl
    {
        public OptionRadioButtonUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Side object used to evaluate whether the binary options are mirrored based on
        /// the associated model's CrosTransmitterSide property.
        /// </summary>
        /// <remarks>
        /// CrosTransmitterSide is a property from a binaural object which is used to determine
        /// where to place the CROS tranmitter when it's enabled. To know whether it should
        /// be placed on the left or right side, the binary options need to be evaluated with the
        /// CrosTransmitterSide. ie when craCrossRec is selected, if CrosTransmitterSide is set to the left,
        /// the left crossrec adjustment should be enabled but craCrosTransmitter should print on thte right. If
        /// CrosTransmitterSide is right, the left crossrec adjustment should be enabled
        /// and craCrosTransmitter should print on the left
        /// </remarks>
        public static readonly DependencyProperty CrosTransmitterSideProperty =
            DependencyProperty.Register("CrosTransmitterSide", typeof(FittingSide), typeof(OptionRadioButtonUserControl),
            new FrameworkPropertyMetadata(FittingSide.None, FrameworkPropertyMetadataOptions.Inherits) );


        /// <summary>
        /// Default is Mono and the value is inherited, so a setting on an ancestor reaches every
        /// nested control unless it is set locally.
        /// </summary>
        public FittingSide CrosTransmitterSide
        {
            get { return (FittingSide) GetValue(CrosTransmitterSideProperty); }
            set { SetValue(CrosTransmitterSideProperty, value); }
        }


        /// <summary>
        /// Defaults to true. The change callback does nothing, so the effect lies only in bindings
        /// that read this property.
        /// </summary>
        public static readonly DependencyProperty ShowLabelsOnTicksProperty =
            DependencyProperty.Register("ShowLabelsOnTicks", typeof(Boolean), typeof(OptionRadioButtonUserControl), new UIPropertyMetadata(true, ShowLabelsOnTicksPropertyChanged));

        public bool ShowLabelsOnTicks
        {
            get { return (Boolean)GetValue(ShowLabelsOnTicksProperty); }
            set { SetValue(ShowLabelsOnTicksProperty, value); }
        }

        public static void ShowLabelsOnTicksPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }


        /// <summary>
        /// Dependency property which can be associated with any object. Used to associate
        /// a user control with an option and visa-versa
        /// </summary>
        /// <example>
        /// In XAML, the prefix "cadCommands" refers to a group of enum values relating to
        /// binaural control. OptionRadioButtonUserControl:AssociatedChoice="{Binding Path=SelectedAdjustment, 
        /// Mode=TwoWay, Converter={cadCommands:BinaryCadCommandConverter craSecondFrontPort, craFrontPort}, 
        /// UpdateSourceTrigger=PropertyChanged}"
        /// </example>
        public static readonly DependencyProperty AssociatedChoiceProperty =
            DependencyProperty.RegisterAttached(
            "AssociatedChoice",
            typeof(IOptionAdjustmentChoice),
            typeof(OptionRadioButtonUserControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Get/set accessor for the associated choice
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IOptionAdjustmentChoice GetAssociatedChoice(DependencyObject obj)
        {
            return (IOptionAdjustmentChoice)obj.GetValue(AssociatedChoiceProperty);
        }

        /// <summary>
        /// Set/set accessor for the associated choice property
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetAssociatedChoice(DependencyObject obj, IOptionAdjustmentChoice value)
        {
            obj.SetValue(AssociatedChoiceProperty, value);
        }


        /// <summary>
        /// This is registered under the name "ShowImageLabel". A
        /// binding by property name has to use that registered name.
        /// </summary>
        public static readonly DependencyProperty ShowImageLabelProperty =
                    DependencyProperty.Register("ShowImageLabel", typeof(Boolean), typeof(OptionRadioButtonUserControl), new UIPropertyMetadata(false, ShowImageLabelPropertyChanged));

        public bool ShowImageLabel
        {
            get { return (Boolean)GetValue(ShowImageLabelProperty); }
            set { SetValue(ShowImageLabelProperty, value); }
        }

        public static void ShowImageLabelPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }



        /// <summary>
        /// Event handler which activates the associated choice when the label is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Label_MouseDown is wired only on a Label in the XAML, so the cast holds for that
            // use.
            Label label = (Label)sender;

            // The Label's DataContext is bound to AssociatedChoice, so this checks the same choice
            // that is selected below. A null choice throws here.
            if (((IOptionAdjustmentChoice)label.DataContext).IsEnabled == true)
            {
                // The choice is read from the Label itself, not from the DataContext. It must be
                // inherited or set on the Label.
                GetAssociatedChoice(label).IsSelected = true;
            }


        }

        /// <summary>
        /// Hover only sets a preview flag. Selection changes on MouseDown, so the choice can show
        /// the option without committing it.
        /// </summary>
        private void GraphicButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Throws if no AssociatedChoice reaches the sender.
            GetAssociatedChoice((DependencyObject)sender).IsSelectionPreviewed = true;
        }

        private void GraphicButton_MouseLeave(object sender, MouseEventArgs e)
        {
            GetAssociatedChoice((DependencyObject)sender).IsSelectionPreviewed = false;
        }
    }
}
