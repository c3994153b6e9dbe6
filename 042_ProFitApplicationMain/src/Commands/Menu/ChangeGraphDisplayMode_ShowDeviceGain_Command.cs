using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// A GraphDisplayModeCommand for Device Gain display mode.
    /// </summary>
    internal class ChangeGraphDisplayMode_ShowDeviceGain_Command : ChangeGraphDisplayModeCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeGraphDisplayMode_ShowDeviceGain_Command" /> class.
        /// </summary>
        /// <param name="uiActionCategory">The User action category.</param>
        public ChangeGraphDisplayMode_ShowDeviceGain_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.GraphContextMenu_DeviceGain);

        /// <summary>
        /// Gets the display mode.
        /// </summary>
        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(
                graphDisplayTypeChange: GraphDisplayType.FrequencyGain,
                showDeviceGain: true);

        /// <summary>
        /// Gets the new display mode.
        /// </summary>
        /// <returns>The new display mode.</returns>
        protected override GraphDisplayModeChange GetNewDisplayMode()
        {
            // Toggles. When device gain is already shown, this requests it hidden. CanExecute and
            // Execute both call this, so each evaluates against the current IsChecked. IsChecked
            // itself still compares against DisplayMode, where device gain is always true.
            return new GraphDisplayModeChange(
                graphDisplayTypeChange: GraphDisplayType.FrequencyGain,
                showDeviceGain: !this.IsChecked);
        }
    }
}
