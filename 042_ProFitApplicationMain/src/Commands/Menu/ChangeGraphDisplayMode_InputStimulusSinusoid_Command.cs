/*
 * Menu command that switches the graph's input stimulus to a sinusoid, through the base class's
 * handling of display mode changes.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// A GraphDisplayModeCommand that selects a sinusoid as the input stimulus.
    /// </summary>
    internal class ChangeGraphDisplayMode_InputStimulusSinusoid_Command : ChangeGraphDisplayModeCommandBase
    {
        public ChangeGraphDisplayMode_InputStimulusSinusoid_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.Sinusoid);

        protected override string DataTrackingGraphViewName => "Sinusoid";

        /// <summary>
        /// Only the input stimulus is named in the change; unlike the multi-curve and show-input
        /// commands, this one does not override GetNewDisplayMode to toggle.
        /// </summary>
        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(inputStimulusChange: InputStimulusType.Sinusoid);
    }
}
