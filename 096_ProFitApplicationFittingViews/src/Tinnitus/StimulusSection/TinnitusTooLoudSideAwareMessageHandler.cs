/*
 * Builds the text of an OK-only dialog shown when a tinnitus setting is too loud for a side.
 * ShowMessage stores the current and message preset indices and the environment name for the given
 * side. It then calls the base handler's ShowMessage with that side converted to a FittingSide.
 * The overridden GetDialogText reads those stored values together with ShowingForSide to choose
 * one of four translated texts. The preset indices are shared by both sides, while environment
 * names are kept per side in a pair.
 */
using Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFitStringEnums;
using IUITranslator = ProFit.Framework.Components.UITranslator;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.Tinnitus.StimulusSection
{
    /// <summary>
    /// WPF message handling for hearing aid too loud exceptions for tinnitus controls
    /// </summary>
    internal class TinnitusTooLoudSideAwareMessageHandler : SideAwareMessageHandlerBase
    {
        /// <summary>
        /// Zero-based preset indices, overwritten on every ShowMessage call; only the message index
        /// appears in the text, shown as index + 1.
        /// </summary>
        private int _currentPresetIndex;
        private int _messagePresetIndex;
        /// <summary>
        /// Per-side environment names; ShowMessage updates only the side passed in, so the other
        /// side keeps whatever it last held.
        /// </summary>
        private IPair<string> _environmentName = new Pair<string>();

        /// <summary>
        /// Public constructor for TinnitusTooLoudSideAwareMessageHandler
        /// </summary>
        public TinnitusTooLoudSideAwareMessageHandler(FittingSide fittingSide)
            : base(fittingSide)
        {
        }

        protected override string DialogAutomationName => "TinnitusTooLoudDialog";
        protected override string DialogTitle => IUITranslator.GetString(ProFitStringKeys.PFVL_Sound);
        protected override List<WPFMessageBoxButton> GetDialogButtons()
        {
            return new List<WPFMessageBoxButton>() { new WPFMessageBoxButton(IUITranslator.GetString(ProFitStringKeys.PFVL_Ok), DialogResult.OK) };
        }

        /// <summary>
        /// Show the message
        /// </summary>
        public void ShowMessage(Side side, int currentPresetIndex, int messagePresetIndex,
            string environmentName)
        {
            _currentPresetIndex = currentPresetIndex;
            _messagePresetIndex = messagePresetIndex;
            _environmentName[side] = environmentName;
            // The fields are set before the base call so that the dialog text built from them
            // matches this call.
            base.ShowMessage(SideConversions.ToFittingSide(side));
        }
        /// <summary>
        /// This method builds the "Show message" dialogue text
        /// </summary>
        protected override string GetDialogText()
        {
            // We don't use the indices in the following line so we don't need to " + 1" them.
            if (_currentPresetIndex == _messagePresetIndex)
            {
                // When the message is about the current preset, the text only names the side:
                // Right or Left fills the translated side label into the format string, and
                // Binaural uses one fixed string.
                if (ShowingForSide != FittingSide.Binaural)
                {
                    return String.Format(CultureInfo.InvariantCulture,
                        IUITranslator.GetString(
                            ProFitStringKeys.PFVL_Binauraldistortioncantdistort_808713_LeftColon_left_righ),
                        IUITranslator.GetString(
                            ShowingForSide == FittingSide.Right ? ProFitStringKeys.DefaultSide_Right : ProFitStringKeys.DefaultSide_Left));
                }
                else
                {
                    return IUITranslator.GetString(
                            ProFitStringKeys.PFVL_Binauraldistortioncantdistort_808715_LeftandRight);
                }
            }
            else
            {
                // For Binaural, equal names give a single name, otherwise right then left joined
                // by " / ", e.g. "Quiet / Music" when right holds Quiet and left holds Music; for
                // one side, that side's stored name is used.
                string perSide = ShowingForSide == FittingSide.Binaural ? (_environmentName.Left == _environmentName.Right ? _environmentName.Left : _environmentName.Right + " / " + _environmentName.Left) // Add the left side if shown separately
                    : ShowingForSide == FittingSide.Binaural ? String.Empty : _environmentName[ShowingForSide];

                // We do use the indices in the following line so we do need to " + 1" them.
                if (ShowingForSide != FittingSide.Binaural)
                {
                    // The preset is shown one-based, so a message preset index of 0 appears as 1
                    // next to the side label and environment name.
                    return String.Format(CultureInfo.InvariantCulture,
                        IUITranslator.GetString(
                            ProFitStringKeys.PFVL_SideColonNotaloudsettinginPreset_1),
                        IUITranslator.GetString(
                            ShowingForSide == FittingSide.Right ? ProFitStringKeys.DefaultSide_Right : ProFitStringKeys.DefaultSide_Left),
                        _messagePresetIndex + 1, perSide);
                }
                else
                {
                    return String.Format(CultureInfo.InvariantCulture,
                        IUITranslator.GetString(
                            ProFitStringKeys.PFVL_NotaloudsettinginPreset_0),
                        _messagePresetIndex + 1, perSide);

                }
            }
        }
    }
}
