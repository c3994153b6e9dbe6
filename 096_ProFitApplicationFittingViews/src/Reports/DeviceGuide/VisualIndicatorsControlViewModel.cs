/*
 * Supplies the visual indicator descriptions shown on a device-guide page, based on a set of
 * per-side LED-enabled adjustments. The constructor keeps the adjustments and raises a change for
 * VisualIndicatorItems so bound views read it.
 */
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using ProFit.ProductSelection;
using ProFitStringEnums;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public class VisualIndicatorsControlViewModel : DeviceGuidePageViewModel
    {
        #region Private variables

        /// <summary>
        /// Kept as given rather than copied, and read again each time VisualIndicatorItems is
        /// enumerated.
        /// </summary>
        private readonly IEnumerable<IAdjustment<bool>> _isLedEnabledAdjustments;

        #endregion

        #region Constructor

        /// <summary>
        /// VisualIndicatorsControlViewModel constructor
        /// </summary>
        /// <param name="context">The context of the fitting view</param>
        /// <param name="isLedEnabledAdjustments">The adjustments of each side indicating whether the visual indicators are enabled (e.g. blinking) for a side or not</param>
        public VisualIndicatorsControlViewModel(IFittingViewModelContext context, IEnumerable<IAdjustment<bool>> isLedEnabledAdjustments)
            : base(context)
        {
            _isLedEnabledAdjustments = isLedEnabledAdjustments;

            OnPropertyChanged("VisualIndicatorItems");
        }

        #endregion Constructor

        #region Public methods and properties

        /// <summary>
        /// As an iterator, each enumeration checks the current positions again. When every
        /// adjustment is at true, the three translated colour names come first, then the LED
        /// function text, giving four items; otherwise only the LED function text is returned. All
        /// also returns true for an empty sequence, so no adjustments still yields four items.
        /// </summary>
        public IEnumerable<string> VisualIndicatorItems
        {
            get
            {
                if (_isLedEnabledAdjustments.All(x => x.Position))
                {
                    yield return DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Red);
                    yield return DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Yellow);
                    yield return DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Green);
                }

                yield return DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.MirageLEDFunction);
            }
        }

        #endregion Public methods and properties
    }
}
