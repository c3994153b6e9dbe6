/*
 * Code-behind for the sound manager view. A left click on a comfort class text block opens a
 * light-dismiss popup holding a single-option range control wired to that class's time constants
 * adjustment, then records the dialog visit for tracking. A left press on the control itself moves
 * keyboard focus to the view.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.General;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public partial class SoundManagerView
    {
        private UIElementAdorner<UpDownControl> _upDownAdorner;

        public SoundManagerView()
        {
            InitializeComponent();
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The casts assume the sender is a TextBlock whose DataContext is a
            // ComfortClassViewModel; any other sender or context throws InvalidCastException.
            var viewModel = (ComfortClassViewModel)((TextBlock)sender).DataContext;

            // The popup size matches the content's 272 by 148; it is centred on the clicked text
            // block and then moved down by 88.
            var popup = new Popup
                        {
                            Width = 272,
                            Height = 148,
                            AllowsTransparency = true,
                            PlacementTarget = (UIElement)sender,
                            Placement = PlacementMode.Center,
                            VerticalOffset = 88
                        };

            // Source is the view, so the path reads the view's current DataContext and the popup's
            // CROS transmitter side follows the view model's value.
            var binding = new Binding("DataContext.CrosTransmitterSide") { Source = this };
            BindingOperations.SetBinding(popup, CrosProperties.CrosVisibilityRulesTransmitterSideProperty, binding);

            var content = new PopupSingleOptionRange
            {
                Width = 272,
                Height = 148,
                HeaderText = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.iLanguage_1729633), viewModel.SoundClassText),
                LeftLabelText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.iLanguage_1729549),
                RightLabelText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.iLanguage_1723502),
                ShowFootnote = true,
                Footnote = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.iLanguage_1726526),
                Adjustment = viewModel.TimeConstantsAdjustment
            };

            popup.Child = content;
            // With StaysOpen false the popup closes when the user clicks outside it.
            popup.StaysOpen = false;
            // Opened only after its child and settings are in place.
            popup.IsOpen = true;
            TrackData.DialogVisited("FittingViewType.TopazFeatures.TimeConstants");
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taking keyboard focus on a left press pulls focus into the view when the user clicks
            // inside it.
            Keyboard.Focus(this);
        }
    }
}
