using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// A GraphDisplayModeCommand that shows or hides the input stimulus curve.
    /// </summary>
    internal class ChangeGraphDisplayMode_ShowInput_Command : ChangeGraphDisplayModeCommandBase
    {
        public ChangeGraphDisplayMode_ShowInput_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.InputOutput_Input_Label);

        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(showInputStimulusChange: true);

        /// <summary>
        /// Toggles, as the device gain command does: when the input is shown, this hides it.
        /// </summary>
        protected override GraphDisplayModeChange GetNewDisplayMode()
        {
            return new GraphDisplayModeChange(showInputStimulusChange: !this.IsChecked);
        }
    }
}
