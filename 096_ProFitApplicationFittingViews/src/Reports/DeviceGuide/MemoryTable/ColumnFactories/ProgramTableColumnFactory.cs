/*
 * Turns a hearing aid's presets into table rows, one per preset. Fitting presets come first,
 * followed by mobile presets. Each row's value and optional template name are delegated to the
 * subclass for that preset index.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public abstract class ProgramTableColumnFactory : GenericTableColumnFactory
    {
        protected override IEnumerable<TemplateNameAndValue> GetTemplatesAndValuesForInstrument(IVirtualHearingAid vha)
        {
            var values = new List<TemplateNameAndValue>();
            var rowIndex = 0;
            // RowIndex runs across both groups. For example, fitting presets 0, 1, 2 and mobile
            // preset 4 produce rows 0 to 3 holding preset indexes 0, 1, 2 and 4.
            foreach (var presetIndex in vha.PresetConfiguration.FittingPresets.Concat(vha.PresetConfiguration.MobilePresets))
            {
                var value = new TemplateNameAndValue
                {
                    Value = GetValue(presetIndex, vha),
                    TemplateNameOverride = GetTemplateNameOverride(presetIndex, vha),
                    RowIndex = rowIndex++
                };
                values.Add(value);
            }

            return values;
        }

        protected abstract string GetValue(int presetIndex, IVirtualHearingAid vha);

        /// <summary>
        /// Returns null by default, so the cell uses the default template unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual string GetTemplateNameOverride(int index, IVirtualHearingAid vha)
        {
            return null;
        }
    }
}
