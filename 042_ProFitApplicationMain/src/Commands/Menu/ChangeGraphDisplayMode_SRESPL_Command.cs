using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Changes the display mode on the graph to Speckemeca SPL only.
    /// </summary>
    internal class ChangeGraphDisplayMode_SRESPL_Command : ChangeGraphDisplayModeCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeGraphDisplayMode_SRESPL_Command" /> class.
        /// </summary>
        /// <param name="uiActionCategory">The User action category.</param>
        public ChangeGraphDisplayMode_SRESPL_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.GraphContextMenu_SRESPL);

        /// <summary>
        /// The data tracking name for the viewed graph.
        /// </summary>
        protected override string DataTrackingGraphViewName => "GV_SRESPL";

        /// <summary>
        /// Gets the display mode.
        /// </summary>
        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(
                graphDisplayTypeChange: GraphDisplayType.FrequencyOutput,
                couplerChange: CouplerMode.Speckmeca);
    }
}
