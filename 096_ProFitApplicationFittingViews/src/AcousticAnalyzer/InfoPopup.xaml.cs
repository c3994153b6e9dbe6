/*
 * Hosts an information icon and a popup, and exposes the popup's placement, offsets, size limits
 * and alignment as bindable dependency properties for the XAML to read. Whether the popup is shown
 * is not a dependency property. It is the plain ShowInformationPopup flag, which reports changes
 * through INotifyPropertyChanged. ShowInformationPopupCommand sets that flag to true. Nothing in
 * this class sets it back to false; that can only happen through the flag's public setter.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ProFit.Controls.CustomMessageCore;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Resources.GlobalResources;


namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Interaction logic for InfoPopup.xaml
    /// </summary>
    public partial class InfoPopup : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties
        // Visibility of the information icon
        public static readonly DependencyProperty ShowInformationIconProperty =
            DependencyProperty.Register("ShowInformationIcon", typeof(bool), typeof(InfoPopup));

        // Offest of the popup
        public static readonly DependencyProperty PopupHorizontalOffsetProperty =
            DependencyProperty.Register("PopupHorizontalOffset", typeof(double), typeof(InfoPopup), new PropertyMetadata(0.0));

        /// <summary>
        /// The property is registered under the name PopupVeritcalOffset, which matches its CLR
        /// wrapper below. Bindings and XAML must use that exact spelling.
        /// </summary>
        public static readonly DependencyProperty PopupVerticalOffsetProperty =
            DependencyProperty.Register("PopupVeritcalOffset", typeof(double), typeof(InfoPopup), new PropertyMetadata(0.0));

        // Placement of the popup
        public static readonly DependencyProperty PopupPlacementProperty =
            DependencyProperty.Register("PopupPlacement", typeof(PlacementMode), typeof(InfoPopup), new PropertyMetadata(PlacementMode.Absolute));

        // Width of the popup
        public static readonly DependencyProperty PopupWidthProperty =
            DependencyProperty.Register("PopupWidth", typeof(double), typeof(InfoPopup), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty PopupMinWidthProperty =
            DependencyProperty.Register("PopupMinWidth", typeof(double), typeof(InfoPopup), new PropertyMetadata(0.0));

        public static readonly DependencyProperty PopupMaxWidthProperty =
            DependencyProperty.Register("PopupMaxWidth", typeof(double), typeof(InfoPopup), new PropertyMetadata(double.PositiveInfinity));

        // Height of the popup
        public static readonly DependencyProperty PopupHeightProperty =
            DependencyProperty.Register("PopupHeight", typeof(double), typeof(InfoPopup), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty PopupMinHeightProperty =
            DependencyProperty.Register("PopupMinHeight", typeof(double), typeof(InfoPopup), new PropertyMetadata(0.0));

        public static readonly DependencyProperty PopupMaxHeightProperty =
            DependencyProperty.Register("PopupMaxHeight", typeof(double), typeof(InfoPopup), new PropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty PopupHorizontalAlignmentProperty =
            DependencyProperty.Register("PopupHorizontalAlignment", typeof(HorizontalAlignment), typeof(InfoPopup), new PropertyMetadata(HorizontalAlignment.Stretch));

        public static readonly DependencyProperty PopupVerticalAlignmentProperty =
            DependencyProperty.Register("PopupVerticalAlignment", typeof(VerticalAlignment), typeof(InfoPopup), new PropertyMetadata(VerticalAlignment.Stretch));
        #endregion

        public InfoPopup()
        {
            // Loads the companion XAML. Named elements and bindings in the markup exist only after
            // this call.
            this.InitializeComponent();
        }

        #region Public Properties
        [Bindable(true)]
        [Category("Behavior")]
        public bool ShowInformationIcon
        {
            get
            {
                return (bool)GetValue(ShowInformationIconProperty);
            }
            set
            {
                SetValue(ShowInformationIconProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Layout")]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupHorizontalOffset
        {
            get
            {
                return (double)GetValue(PopupHorizontalOffsetProperty);
            }
            set
            {
                SetValue(PopupHorizontalOffsetProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Layout")]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupVeritcalOffset
        {
            get
            {
                return (double)GetValue(PopupVerticalOffsetProperty);
            }
            set
            {
                SetValue(PopupVerticalOffsetProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Layout")]
        public PlacementMode PopupPlacement
        {
            get
            {
                return (PlacementMode)GetValue(PopupPlacementProperty);
            }
            set
            {
                SetValue(PopupPlacementProperty, value);
            }
        }

        [Bindable(true)]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupWidth
        {
            get
            {
                return (double)GetValue(PopupWidthProperty);
            }
            set
            {
                SetValue(PopupWidthProperty, value);
            }
        }

        [Bindable(true)]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupMinWidth
        {
            get
            {
                return (double)GetValue(PopupMinWidthProperty);
            }
            set
            {
                SetValue(PopupMinWidthProperty, value);
            }
        }

        [Bindable(true)]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupMaxWidth
        {
            get
            {
                return (double)GetValue(PopupMaxWidthProperty);
            }
            set
            {
                SetValue(PopupMaxWidthProperty, value);
            }
        }

        [Bindable(true)]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupHeight
        {
            get
            {
                return (double)GetValue(PopupHeightProperty);
            }
            set
            {
                SetValue(PopupHeightProperty, value);
            }
        }

        [Bindable(true)]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupMinHeight
        {
            get
            {
                return (double)GetValue(PopupMinHeightProperty);
            }
            set
            {
                SetValue(PopupMinHeightProperty, value);
            }
        }

        [Bindable(true)]
        [TypeConverter(typeof(LengthConverter))]
        public double PopupMaxHeight
        {
            get
            {
                return (double)GetValue(PopupMaxHeightProperty);
            }
            set
            {
                SetValue(PopupMaxHeightProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Layout")]
        public HorizontalAlignment PopupHorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(PopupHorizontalAlignmentProperty);
            }
            set
            {
                SetValue(PopupHorizontalAlignmentProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Layout")]
        public VerticalAlignment PopupVerticalAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(PopupVerticalAlignmentProperty);
            }
            set
            {
                SetValue(PopupVerticalAlignmentProperty, value);
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DelegateCommand ShowInformationPopupCommand
        {
            get
            {
                // The command is created on first access and then cached in the field, so every
                // binding shares one instance. Its parameter is ignored, and it only ever opens
                // the popup by setting the flag to true.
                return this.showInformationPopupCommand ?? (this.showInformationPopupCommand = new DelegateCommand(_ => { this.ShowInformationPopup = true; }));
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShowInformationPopup
        {
            get
            {
                return this.showInformationPopup;
            }

            set
            {
                // The value is stored without comparing it to the old one. PropertyChanged is
                // therefore raised on every assignment, even when the value does not change.
                this.showInformationPopup = value;
                this.OnPropertyChanged("ShowInformationPopup");
            }
        }

        #endregion
        
        #region Private Fields
        private DelegateCommand showInformationPopupCommand;
        private bool showInformationPopup;
        #endregion

        #region INotifyPropertyChanged Implementation
        /// <summary>
        /// Only ShowInformationPopup raises this event. The dependency properties notify through
        /// WPF's own property system.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call lets the flag change when no listener is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
