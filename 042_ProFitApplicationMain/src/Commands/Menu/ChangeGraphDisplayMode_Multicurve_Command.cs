using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// A GraphDisplayModeCommand that shows or hides the multi-curve display.
    /// </summary>
    internal class ChangeGraphDisplayMode_Multicurve_Command : ChangeGraphDisplayModeCommandBase
    {
        public ChangeGraphDisplayMode_Multicurve_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.CurveLegend_Multicurve);

        protected override string DataTrackingGraphViewName => "GV_Multicurve";

        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(multiCurveChange: true);

        /// <summary>
        /// Toggles, as the device gain command does: when multi-curve is shown, this hides it.
        /// </summary>
        protected override GraphDisplayModeChange GetNewDisplayMode()
        {
            return new GraphDisplayModeChange(multiCurveChange: !this.IsChecked);
        }
    }
}
