using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections
{
    /// <summary>
    /// This is the view model for the Visual Indicators subsection in the Device Guide Preview.
    /// This viewmodel is created, rather than using the indicators portion of the Shared VM,
    /// given the complexity and methods of extracting the values of the adjustments that
    /// need to be measured and evaluated for the display.
    /// </summary>
    public class VisualIndicatorsSubSectionViewModel : PropertyChangedViewModel
    {
        #region Fields
        /// <summary>
        /// Adjustments are read every time VisualIndicatorItems is enumerated, not copied at
        /// construction.
        /// </summary>
        readonly IEnumerable<IAdjustment<bool>> _isLedEnabledAdjustments;
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isLedEnabledAdjustments">Contains a list of booleans toggling whether or not the LED is enabled.</param>
        public VisualIndicatorsSubSectionViewModel(IEnumerable<IAdjustment<bool>> isLedEnabledAdjustments)
        {
            _isLedEnabledAdjustments = isLedEnabledAdjustments;

            // Raised at construction so any binding already attached reads the list again.
            OnPropertyChanged(nameof(VisualIndicatorItems));
        }
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Gets a list of translated strings describing the light flashes of the LED.
        /// </summary>
        /// <returns>The strings to display for the visual indicator.</returns>
        public IEnumerable<string> VisualIndicatorItems
        {
            get
            {
                // The three "yes, three flashes" lines appear only when every LED adjustment is
                // on; an empty adjustment list also counts as all on.
                if (_isLedEnabledAdjustments.All(x => x.Position))
                {
                    string yes = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VisualIndicatorYes);
                    string three = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VisualIndicatorThree);
                    string flashes = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VisualIndicatorFlashes);

                    foreach (string value in new[] { yes, three, flashes })
                    {
                        yield return value;
                    }
                }

                // The note line is always returned, even when the LED lines are left out.
                string note = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VisualIndicatorNote);

                yield return note;
            }
        }
        #endregion
    }
}
