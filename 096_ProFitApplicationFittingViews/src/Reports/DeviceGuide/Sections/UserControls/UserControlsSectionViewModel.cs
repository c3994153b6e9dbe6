/*
 * Builds the user controls section of the device guide from a fixed list of subsection factories,
 * one per function such as volume, mute or accessory streaming. MEF exports the view model as
 * non-shared, so each import gets its own instance. When the section becomes active, each factory
 * is asked whether its function is supported and, if so, to build its subsection. Null results are
 * dropped and the rest are stored in SubSections in factory order. IsAvailable then depends on
 * those subsections or on the remote-indicator flag.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFitStringEnums;
using static ProFit.Application.FittingViews.Reports.DeviceGuide.Translation.DeviceGuideTranslator;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls
{
    /// <summary>
    /// Provides a section containing text which describes the user control features of a device.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class UserControlsSectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// Holds the subsections from the last activation; it stays unset until SetActive has run.
        /// </summary>
        private IEnumerable<DeviceGuideSubSectionViewModel> _subSections;

        [ImportingConstructor]
        public UserControlsSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel, SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel)
            : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        #region Public Properties

        /// <summary>
        /// Available when at least one subsection was built, or when remote-initiated indicators
        /// are shown even without any subsection.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return (SubSections.Any() || _showIndicatorsInitiatedFromRemote);
            }
        }
        public IEnumerable<DeviceGuideSubSectionViewModel> SubSections
        {
            get
            {
                return _subSections;
            }

            set
            {
                SetProperty(ref _subSections, value);
            }
        }

        #endregion

        /// <summary>
        /// The base activation runs first, so the base state used by the factories is prepared
        /// before the text is built.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            BuildLevelsSectionText();
        }

        private void BuildLevelsSectionText()
        {
            // The list order is the order in which the subsections appear in the guide; each
            // factory gets this view model as parent plus the same accessory and feature flags.
            var subSectionFactories = new List<UserControlSubSectionFactory>
            {
                new VolumeUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new TinnitusUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new BalanceUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new MuteUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new PowerOffUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new AccessoryVolumeUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new AccessoryStreamUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new PersonalVoiceAssistantUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new EdgeModeUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
                new OfflineModeUserControlSubSectionFactory(this, _accessoriesViewModel, _supportsLEAudioAccessories, _showIndicatorsInitiatedFromRemote),
            };

            var subSectionsList = new List<DeviceGuideSubSectionViewModel>();

            foreach (var factory in subSectionFactories)
            {
                // Unsupported functions are skipped before BuildSubSection is called, so a factory
                // never builds text for a function the device lacks.
                if (!factory.IsSupported)
                {
                    continue;
                }

                var subSection = factory.BuildSubSection();
                // A supported factory can still return null when no gesture produced text, as the
                // accessory stream factory does.
                if (subSection == null)
                {
                    continue;
                }

                subSectionsList.Add(subSection);
            }

            // Setting the property replaces the whole collection through SetProperty instead of
            // changing the old list.
            SubSections = subSectionsList;
        }
    }
}
