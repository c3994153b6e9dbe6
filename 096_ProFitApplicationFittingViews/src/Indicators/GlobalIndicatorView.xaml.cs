/*
 * Code-behind for the indicator settings view. It passes each voice-language ComboBox selection to
 * the GlobalIndicatorContainerViewModel in DataContext, which judges whether the language change
 * should be cancelled. A flag ignores any selection change raised while one is still being
 * handled.
 */
using System.Windows;
using System.Windows.Controls;

using PRINOZO.VirtualFitting.Features.Indicators;

using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for GlobalIndicatorView.xaml
    /// </summary>
    public partial class GlobalIndicatorView : UserControl
    {
        /// <summary>
        /// Keeps track of code-behind initiated ComboBox selection changes.
        /// </summary>
        private bool handlingSelectionChanged = false;

        public GlobalIndicatorView()
        {
            InitializeComponent();
        }

        private void Indicator_VoiceLanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events raised while the flag is set, such as nested SelectionChanged events during
            // the view model call, are skipped so handling does not recurse.
            if (!handlingSelectionChanged)
            {
                try
                {
                    handlingSelectionChanged = true;

                    // Only the first added item is used; a change that only removes items does
                    // nothing.
                    if (e.AddedItems.Count > 0)
                    {
                        NGIOptionAdjustmentChoice<IndicatorSpeechLanguage> addedItem = 
                            e.AddedItems[0] as NGIOptionAdjustmentChoice<IndicatorSpeechLanguage>;
                        
                        // Items of any other type become null through the as-cast and are ignored.
                        if (addedItem != null)
                        {
                            (this.DataContext as GlobalIndicatorContainerViewModel).ShouldCancelLanguageChange(addedItem);
                        }
                    }

                }
                finally
                {
                    // Cleared in finally so an exception from the view model does not leave later
                    // selections ignored.
                    handlingSelectionChanged = false;
                }
            }
        }
    }
}
