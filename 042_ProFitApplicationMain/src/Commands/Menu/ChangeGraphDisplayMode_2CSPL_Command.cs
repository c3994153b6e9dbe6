using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Changes the display mode on the graph to 2CC SPL only.
    /// </summary>
    internal class ChangeGraphDisplayMode_2CSPL_Command : ChangeGraphDisplayModeCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeGraphDisplayMode_2CSPL_Command" /> class.
        /// </summary>
        /// <param name="uiActionCategory">The User action category.</param>
        public ChangeGraphDisplayMode_2CSPL_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.GraphContextMenu_2CSPL);

        /// <summary>
        /// The data tracking name for the viewed graph.
        /// </summary>
        protected override string DataTrackingGraphViewName => "GV_2CSPL";

        /// <summary>
        /// Gets the display mode.
        /// </summary>
        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(
                graphDisplayTypeChange: GraphDisplayType.FrequencyOutput,
                couplerChange: CouplerMode.TwoCc);
    }
}
