/*
 * Fills the program column: mobile presets show the mobile text, and all other presets show their
 * number counted from one. Auto-streaming presets also carry a template name override, so the view
 * can render those cells with a different template.
 */
using System.Globalization;
using System.Linq;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public class DeviceGuideProgramColumnFactory : ProgramTableColumnFactory
    {
        /// <summary>
        /// Public, so the view side can match cells carrying this template name.
        /// </summary>
        public static readonly string StreamingTemplateName = "streamingTemplate";

        protected override string ColumnName => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_ProgramsLabel);

        protected override string GetValue(int presetIndex, IVirtualHearingAid vha)
        {
            if (vha.PresetConfiguration.MobilePresets.Contains(presetIndex))
            {
                return DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_Mobile);
            }
            else
            {
                // Converts the zero-based preset index to a one-based number, formatted in the
                // current culture; index 2 shows as "3".
                return (presetIndex + 1).ToString(CultureInfo.CurrentCulture);
            }
        }

        protected override string GetTemplateNameOverride(int presetIndex, IVirtualHearingAid vha)
        {
            // Null means "use the default template"; only auto-streaming preset indexes get the
            // streaming template.
            return !vha.PresetConfiguration.AutoStreamingPresets.Contains(presetIndex) ?
                null :
                StreamingTemplateName;
        }
    }
}
