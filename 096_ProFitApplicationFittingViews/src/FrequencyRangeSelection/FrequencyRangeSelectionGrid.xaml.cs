using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    /// <summary>
    /// Interaction logic for FrequencyRangeSelectionGrid.xaml
    /// </summary>
    public partial class FrequencyRangeSelectionGrid : UserControl
    {
        /// <summary>
        /// Registered with no default value, so the text is null until set.
        /// </summary>
        public static readonly DependencyProperty ExpandModelingGridTextProperty =
            DependencyProperty.Register("ExpandModelingGridText", typeof(string), typeof (FrequencyRangeSelectionGrid),
            new UIPropertyMetadata());

        public static readonly DependencyProperty ExpandModelingGridToolTipProperty =
            DependencyProperty.Register("ExpandModelingGridToolTip", typeof(object), typeof(FrequencyRangeSelectionGrid),
            new UIPropertyMetadata());

        public static readonly DependencyProperty CollapseModelingGridToolTipProperty =
            DependencyProperty.Register("CollapseModelingGridToolTip", typeof(object), typeof(FrequencyRangeSelectionGrid),
            new UIPropertyMetadata());

        public static readonly DependencyProperty ExpandedViewToolTipProperty =
            DependencyProperty.Register("ExpandedViewToolTip", typeof(object), typeof(FrequencyRangeSelectionGrid),
            new UIPropertyMetadata());

        public static readonly DependencyProperty CondensedViewToolTipProperty =
            DependencyProperty.Register("CondensedViewToolTip", typeof(object), typeof(FrequencyRangeSelectionGrid),
            new UIPropertyMetadata());

        /// <summary>
        /// Defaults to Collapsed, so the Basic/Advanced controls stay hidden unless a host sets
        /// this.
        /// </summary>
        public static readonly DependencyProperty BasicAdvancedVisibilityProperty =
            DependencyProperty.Register("BasicAdvancedVisibility", typeof(Visibility), typeof(FrequencyRangeSelectionGrid),
            new FrameworkPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ModelingGridFooterTemplateProperty =
            DependencyProperty.Register("ModelingGridFooterTemplate", typeof(DataTemplate), typeof(FrequencyRangeSelectionGrid),
            new UIPropertyMetadata());

        /// <summary>
        /// Defaults to true, so selection is allowed unless a host turns it off.
        /// </summary>
        public static readonly DependencyProperty IsFrequencySelectionEnabledProperty =
            DependencyProperty.Register("IsFrequencySelectionEnabled", typeof (bool), typeof (FrequencyRangeSelectionGrid),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Defaults to false, so the selected state is displayed unless a host opts out.
        /// </summary>
        public static readonly DependencyProperty DontDisplaySelectedStateProperty =
            DependencyProperty.Register("DontDisplaySelectedState", typeof(bool), typeof(FrequencyRangeSelectionGrid),
            new FrameworkPropertyMetadata(false));

        #region Constructor.

        public FrequencyRangeSelectionGrid()
        {
            InitializeComponent();
        }

        #endregion

        #region Dependency properties.

        /// <summary>
        /// Gets/sets the text displayed when the modeling grid layout is collapsed - i.e. the
        /// text on the expanding button.
        /// </summary>
        public string ExpandModelingGridText
        {
            get
            {
                return (string)GetValue(ExpandModelingGridTextProperty);
            }
            set
            {
                SetValue(ExpandModelingGridTextProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the tooltip displayed on mouse-over of the expand modeling control.
        /// </summary>
        public object ExpandModelingGridToolTip
        {
            get
            {
                return GetValue(ExpandModelingGridToolTipProperty);
            }
            set
            {
                SetValue(ExpandModelingGridToolTipProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the tooltip displayed on mouse-over of the collapse modeling control.
        /// </summary>
        public object CollapseModelingGridToolTip
        {
            get
            {
                return GetValue(CollapseModelingGridToolTipProperty);
            }
            set
            {
                SetValue(CollapseModelingGridToolTipProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the tooltip displayed on mouse-over of the E/C button.
        /// </summary>
        public object ExpandedViewToolTip
        {
            get
            {
                return GetValue(ExpandedViewToolTipProperty);
            }
            set
            {
                SetValue(ExpandedViewToolTipProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the tooltip displayed on mouse-over of the C/E button.
        /// </summary>
        public object CondensedViewToolTip
        {
            get
            {
                return GetValue(CondensedViewToolTipProperty);
            }
            set
            {
                SetValue(CondensedViewToolTipProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the visibility of the Basic/Advanced grid controls.
        /// </summary>
        public Visibility BasicAdvancedVisibility
        {
            get
            {
                return (Visibility)GetValue(BasicAdvancedVisibilityProperty);
            }
            set
            {
                SetValue(BasicAdvancedVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the DataTemplate used to show the footer of the pin grid.
        /// </summary>
        public DataTemplate ModelingGridFooterTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ModelingGridFooterTemplateProperty);
            }
            set
            {
                SetValue(ModelingGridFooterTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets whether selecting frequency ranges/frequency range groups/all frequency ranges is enabled for the control.
        /// </summary>
        public bool IsFrequencySelectionEnabled
        {
            get
            {
                return (bool)GetValue(IsFrequencySelectionEnabledProperty);
            }
            set
            {
                SetValue(IsFrequencySelectionEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets whether the view should not display the corresponding selection state after the mouse
        /// is clicked and released.
        /// DDSS is sort of the inverse to Preview. Since the control sets the IsSelected flag
        /// at the clicked location to true after the click, the control will be highlighted and
        /// the user won't be able to tell if something was actually selected. By setting this flag to true,
        /// we ensure that selections cannot be displayed after the click/release event. This way,
        /// the user can tell that something actually was selected because the Range won't be highlighted
        /// while the mouse is down (it sees the Preview state instead)
        /// </summary>
        public bool DontDisplaySelectedState
        {
            get
            {
                return (bool)GetValue(DontDisplaySelectedStateProperty);
            }
            set
            {
                SetValue(DontDisplaySelectedStateProperty, value);
            }
        }

        #endregion
    }
}
