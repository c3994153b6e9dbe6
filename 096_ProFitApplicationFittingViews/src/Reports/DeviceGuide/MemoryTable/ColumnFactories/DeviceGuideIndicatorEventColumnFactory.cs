/*
 * Builds the event column with one row per indicator in the shared composite indicator view model,
 * showing that indicator's label. The rows are not built per preset. The hearing aid passed in is
 * not read, so each side's rows depend only on the view model's indicator list and its order.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public class DeviceGuideIndicatorEventColumnFactory : GenericTableColumnFactory
    {
        private readonly CompositeIndicatorViewModel _compositeIndicatorViewModel;

        public DeviceGuideIndicatorEventColumnFactory(CompositeIndicatorViewModel compositeIndicatorViewModel)
        {
            // A null view model throws here at construction instead of failing later during table
            // generation.
            _compositeIndicatorViewModel = compositeIndicatorViewModel.ThrowIfNull(nameof(compositeIndicatorViewModel));
        }

        protected override string ColumnName => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_EventLabel);

        protected override IEnumerable<TemplateNameAndValue> GetTemplatesAndValuesForInstrument(IVirtualHearingAid vha)
        {
            var rowIndex = 0;
            var values = new List<TemplateNameAndValue>();
            foreach (var ii in _compositeIndicatorViewModel.IndividualIndicators)
            {
                var value = new TemplateNameAndValue
                {
                    Value = ii.Label,
                    TemplateNameOverride = null,
                    RowIndex = rowIndex++,
                };
                values.Add(value);
            }

            return values;
        }
    }
}
