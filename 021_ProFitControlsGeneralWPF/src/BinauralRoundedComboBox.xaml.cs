/*
 * Adds a second, binaural selection to the rounded combo box, made of an items source, a selected
 * item and an enabled flag held as dependency properties. Each property's static change callback
 * forwards to an instance handler, which raises change notifications and calls
 * base.RefreshDisplayStrings. The shown text is not stored but computed on each read from the
 * selected item by the interpreter chosen in SetupDataInterpreterStrategy.
 */
using System.Collections.Generic;
using System.Windows;
using ProFit.Controls.General.WPF;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Interaction logic for BinauralRoundedComboBox.xaml
    /// </summary>
    public partial class BinauralRoundedComboBox
    {
        public BinauralRoundedComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Supplies the interpreter that BinauralDisplayString uses to turn BinauralSelectedItem
        /// into text.
        /// </summary>
        protected override void SetupDataInterpreterStrategy()
        {
            DataInterpreter = new FittingFormulaOptionAdjustmentChoiceInterpreterStrategy();
        }

        public IEnumerable<object> BinauralItemsSource
        {
            get { return (IEnumerable<object>)GetValue(BinauralItemsSourceProperty); }
            set { SetValue(BinauralItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty BinauralItemsSourceProperty =
            DependencyProperty.Register("BinauralItemsSource",
                typeof(IEnumerable<object>), typeof(BinauralComboBoxBase),
                new UIPropertyMetadata(default(IEnumerable<object>),
                    BinauralItemsSourcePropertyChanged));

        public static void BinauralItemsSourcePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralRoundedComboBox)sender).OnBinauralItemsSourceChanged(e);
        }

        /// <summary>
        /// Tells bindings on BinauralSelectedItem to re-read it against the new list, then
        /// refreshes mode and text.
        /// </summary>
        private void OnBinauralItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(BinauralSelectedItem));
            RefreshMode();
            RefreshDisplayStrings();
        }


        public object BinauralSelectedItem
        {
            get { return GetValue(BinauralSelectedItemProperty); }
            set { SetValue(BinauralSelectedItemProperty, value); }
        }

        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding write the chosen item back to its source
        /// without setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty BinauralSelectedItemProperty =
            DependencyProperty.Register("BinauralSelectedItem",
                typeof(object), typeof(BinauralComboBoxBase),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    BinauralSelectedItemPropertyChanged));

        public static void BinauralSelectedItemPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralRoundedComboBox)sender).OnBinauralSelectedItemChanged(e);
        }

        /// <summary>
        /// Text is refreshed before mode here, the reverse of the items-source handler, and both
        /// paths end in base.RefreshDisplayStrings.
        /// </summary>
        private void OnBinauralSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            RefreshDisplayStrings();
            RefreshMode();
        }


        public bool IsBinauralEnabled
        {
            get { return (bool)GetValue(IsBinauralEnabledProperty); }
            set { SetValue(IsBinauralEnabledProperty, value); }
        }

        /// <summary>
        /// The default is true, so IsBinauralEnabled reads true until a binding or setter changes
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsBinauralEnabledProperty =
            DependencyProperty.Register("IsBinauralEnabled",
                typeof(bool), typeof(BinauralComboBoxBase),
                new UIPropertyMetadata(true,
                    IsBinauralEnabledPropertyChanged));

        public static void IsBinauralEnabledPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralRoundedComboBox)sender).OnIsBinauralEnabledChanged(e);
        }

        private void OnIsBinauralEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            RefreshMode();
        }

        /// <summary>
        /// Computed on each read, so a bound view updates only when RefreshDisplayStrings raises
        /// its change notification.
        /// </summary>
        public string BinauralDisplayString => DataInterpreter.GetDisplayString(BinauralSelectedItem);

        public void RefreshDisplayStrings()
        {
            this.RaisePropertyChanged(() => BinauralDisplayString);
            base.RefreshDisplayStrings();
        }

        /// <summary>
        /// Re-announces BinauralItemsSource so bindings re-evaluate it, then refreshes the base
        /// display strings; it raises nothing for BinauralDisplayString.
        /// </summary>
        public void RefreshMode()
        {
            this.RaisePropertyChanged(() => BinauralItemsSource);
            base.RefreshDisplayStrings();
        }
    }
}
