namespace ProFit.Application.FittingViews.Memories
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Framework.Utils;

    /// <summary>
    /// The factory that automatically creates the PresetSelctorViewModels.
    /// </summary>
    [Export(typeof(IPresetSelectorViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PresetSelectorViewModelFactory : IPresetSelectorViewModelFactory
    {
        /// <summary>
        /// Gets or sets the Right side fitting instrument.
        /// </summary>
        [Import("right")]
        public IFittingInstrument? RightFittingInstrument { get; set; }

        /// <summary>
        /// Gets or sets the left side fitting instrument.
        /// </summary>
        [Import("left")]
        public IFittingInstrument? LeftFittingInstrument { get; set; }

        /// <summary>
        /// Creates the memories.
        /// </summary>
        /// <param name="currentMemoryIndex">Index of the current memory.</param>
        /// <param name="propertyChangedEventHandler">The property changed event handler that will be subscribed to the
        /// PropertyChanged event of each memory.</param>
        /// <param name="includeCustom">Shows all presets including include custom presets when true; only base presets when false.</param>
        /// <returns>
        /// A list of PresetSelectorViewModels.
        /// </returns>
        public IEnumerable<MemorySelectorViewModel> CreateMemories(int currentMemoryIndex, PropertyChangedEventHandler? propertyChangedEventHandler = null, bool includeCustom = false)
        {
            var pmList = new List<MemorySelectorViewModel>();

            var leftHa = this.LeftFittingInstrument?.VirtualHearingAid;
            var rightHa = this.RightFittingInstrument?.VirtualHearingAid;

            // With no hearing aid on either side, the result is an empty list.
            if (leftHa == null && rightHa == null)
            {
                return pmList;
            }

            List<int> editableMemoryIndices;
            if (includeCustom)
            {
                // A missing instrument counts as having no custom preset loaded, since only one
                // hearing aid may be present.
                editableMemoryIndices = PresetUtils.GetAllEditablePresetsForAllInstruments(this.LeftFittingInstrument?.IsCustomPresetLoaded() ?? false, leftHa, this.RightFittingInstrument?.IsCustomPresetLoaded() ?? false, rightHa).ToList();
            }
            else
            {
                editableMemoryIndices = PresetUtils.GetBasePresetIndicesForAllInstruments(leftHa, rightHa).ToList();
            }

            foreach (int idx in editableMemoryIndices)
            {
                // A memory counts as custom if it is a custom preset on either ear.
                bool customPreset = PresetUtils.IsCustomPreset(leftHa, idx) || PresetUtils.IsCustomPreset(rightHa, idx);
                // An ear that lacks the hearing aid gets a null label, which
                // MemorySelectorViewModel reads as the memory not being supported on that side.
                var item = new MemorySelectorViewModel { LeftLabel = GetEnvironmentName(this.LeftFittingInstrument, idx), RightLabel = GetEnvironmentName(this.RightFittingInstrument, idx), MemoryIndex = idx, IsChecked = currentMemoryIndex == idx, IsCustomPreset = customPreset, };
                pmList.Add(item);
            }

            foreach (MemorySelectorViewModel vm in pmList)
            {
                // Handlers are attached only after every property has been set, so building the
                // items raises no events to the subscriber.
                vm.PropertyChanged += propertyChangedEventHandler;
            }

            return pmList;
        }

        private static string? GetEnvironmentName(IFittingInstrument? instrument, int presetIndex)
        {
            if (instrument?.VirtualHearingAid == null)
            {
                return null;
            }

            if (PresetUtils.IsCustomPreset(instrument.VirtualHearingAid, presetIndex))
            {
                // Custom presets take their name from the cloud information; when there is none,
                // this returns null, which marks the memory as absent on that ear.
                return instrument.CloudInformation?.CurrentlyLoadedCustomPresetName;
            }

            return PresetUtils.GetLocalizedCurrentEnvironmentName(instrument.VirtualHearingAid, presetIndex);
        }
    }
}
