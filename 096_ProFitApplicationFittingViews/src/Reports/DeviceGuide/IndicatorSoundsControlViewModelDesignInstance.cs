/*
 * Supplies fixed sample rows for design-time use, with no instruments and every support flag off,
 * so the view can be laid out without a fitting session.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Design-time instance of IndicatorSoundsControlViewModelBase.
    /// </summary>
    public class IndicatorSoundsControlViewModelDesignInstance : IndicatorSoundsControlViewModelBase
    {
        /// <summary>
        /// Both instruments are null, so the base constructor's volume-side test finds no enabled
        /// indicator on either side.
        /// </summary>
        public IndicatorSoundsControlViewModelDesignInstance()
            : base(
                new Pair<IFittingInstrument>(null, null), false, false,
                false)
        {
        }

        /// <summary>
        /// Tinnitus and balance stay hidden. The inherited volume visibility is also false, because
        /// the support flag passed in is false.
        /// </summary>
        public override bool ShouldShowTinnitusIndicatorEnabledState => false;
        public override bool ShouldShowBalanceIndicatorEnabledState => false;

        /// <summary>
        /// Builds a new list on each read, unlike the cached list in the tone view model. Rows run
        /// from maximum to minimum with 5 down to 1 copies of the solid tone template, and only the
        /// minimum row has a position label.
        /// </summary>
        public override IEnumerable<IndicatorSoundsItem> IndicatorSoundsItems
        {
            get
            {
                var itemMaxClicks = new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 5),
                    IndicatorDescription = "Maximum - 5 beeps"
                };
                var itemUpTone = new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 4),
                    IndicatorDescription = "Louder/Softer tone series"
                };
                var itemHomeTone = new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 3),
                    IndicatorDescription = "Start/Home - 3 beeps"
                };
                // The up and down rows share one description and differ only in their 4 and 2
                // template copies.
                var itemDownTone = new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 2),
                    IndicatorDescription = "Louder/Softer tone series"
                };
                var itemMinClicks = new IndicatorSoundsItem
                {
                    PositionDescription = "Minimum",
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 1),
                    IndicatorDescription = "Minimum - 1 beep"
                };
                return new List<IndicatorSoundsItem>
                {
                    itemMaxClicks,
                    itemUpTone,
                    itemHomeTone,
                    itemDownTone,
                    itemMinClicks,
                };
            }
        }

        /// <summary>
        /// Null here, although HasDisclaimer still reports true.
        /// </summary>
        public override string Disclaimer => null;
    }
}
