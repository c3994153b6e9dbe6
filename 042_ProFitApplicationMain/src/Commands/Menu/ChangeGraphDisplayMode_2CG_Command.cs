using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Changes the display mode on the graph to 2cc Gain only.
    /// </summary>
    internal class ChangeGraphDisplayMode_2CG_Command : ChangeGraphDisplayModeCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeGraphDisplayMode_2CG_Command" /> class.
        /// </summary>
        /// <param name="uiActionCategory">The User action category.</param>
        public ChangeGraphDisplayMode_2CG_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.GraphContextMenu_2CG);

        /// <summary>
        /// The data tracking name for the viewed graph.
        /// </summary>
        protected override string DataTrackingGraphViewName => "GV_2CG";

        /// <summary>
        /// Gets the display mode.
        /// </summary>
        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(
                graphDisplayTypeChange: GraphDisplayType.FrequencyGain,
                couplerChange: CouplerMode.TwoCc);
    }
}
