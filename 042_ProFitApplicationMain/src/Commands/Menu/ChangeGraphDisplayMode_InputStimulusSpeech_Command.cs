/*
 * Menu command that switches the graph's input stimulus to speech, through the base class's
 * handling of display mode changes.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// A GraphDisplayModeCommand that selects speech as the input stimulus.
    /// </summary>
    internal class ChangeGraphDisplayMode_InputStimulusSpeech_Command : ChangeGraphDisplayModeCommandBase
    {
        public ChangeGraphDisplayMode_InputStimulusSpeech_Command(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.Speech);

        protected override string DataTrackingGraphViewName => "Speech";

        /// <summary>
        /// This sets only the input stimulus and does not override GetNewDisplayMode, so it does
        /// not toggle as the multi-curve command does.
        /// </summary>
        protected override GraphDisplayModeChange DisplayMode =>
            new GraphDisplayModeChange(inputStimulusChange: InputStimulusType.Speech);
    }
}
