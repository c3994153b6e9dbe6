/*
 * Builds the pages of a printable device guide for one fitting side and exposes tone-sequence
 * generation to the section view models it composes. GetPageViewModels picks the left or right MEF
 * container, registers this director in it as IGenerateToneSequenceProvider, and keeps the
 * configuration panel view model active while pages are built. Guide sections are stacked into
 * panels and measured one by one, and a new page starts whenever a panel nearly fills the
 * available height. Wireless accessory pages follow, one page each, chosen by the constructor
 * flags and by whether either instrument supports LE Audio. The constructor also sets the
 * translator context that PageTitle and BeforePrinting use for their strings.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.DeviceInformation;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.HFTDRemoteControl;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.LowBattery;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.ManagePhoneCalls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.ManualAlert;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.MyZenrovio;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.PhoneCompatibility;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Programs;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.T2RemoteControl;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.TipsForSuccess;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class DeviceGuideReportDirector : ReportDirector, IGenerateToneSequenceProvider
    {
        /// <summary>
        /// Fixed at construction. The phone-compatibility and tips flags gate sections in
        /// AddDynamicSections; the other five gate accessory pages in AddWirelessAccessoryPages,
        /// and the StarLink2 flag is also passed to DeviceGuideSectionViewModel.
        /// </summary>
        private readonly bool _includePhoneCompatibility;
        private readonly bool _includeTipsForSuccess;
        private readonly bool _includeStarLink2Remote;
        private readonly bool _includeTvStreamer;
        private readonly bool _includeParisMfa;
        private readonly bool _includeMiniRemoteMic;
        private readonly bool _includeNuanceTableMic;

        public DeviceGuideReportDirector(ProFitFittingController fittingController,
                                         bool includePhoneCompatibility,
                                         bool includeTipsForSuccess,
                                         bool includeStarLink2Remote,
                                         bool includeTvStreamer,
                                         bool includeParisMfa,
                                         bool includeMiniRemoteMic,
                                         bool includeNuanceTableMic,
                                         String targetAudience,
                                         String locale)
            : base(fittingController)
        {
            _includePhoneCompatibility = includePhoneCompatibility;
            _includeTipsForSuccess = includeTipsForSuccess;
            _includeStarLink2Remote = includeStarLink2Remote;
            _includeTvStreamer = includeTvStreamer;
            _includeParisMfa = includeParisMfa;
            _includeMiniRemoteMic = includeMiniRemoteMic;
            _includeNuanceTableMic = includeNuanceTableMic;

            // Called on the type rather than on this instance, so the audience and locale are not
            // held by the director; PageTitle and BeforePrinting both read strings through
            // DeviceGuideTranslator afterwards.
            DeviceGuideTranslator.SetTranslatorContext(targetAudience, locale);

            // Another call on the type, not on a section instance; it is made before any section
            // view model is resolved in GetPageViewModels.
            DeviceGuideSectionViewModel.SetShowIndicatorsInitiatedFromRemote(_includeStarLink2Remote);
        }

        public override String PageTitle => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.S3501);

        protected override IEnumerable<ReportPageViewModel> GetPageViewModels(CompositionContainer rightSideContainer,
                                                                              CompositionContainer leftSideContainer,
                                                                              Size availableContentArea)
        {
            // The left container is used whenever the current side includes Left; the right
            // container is used only when it does not.
            var fittingSideContainer = (leftSideContainer.GetExportedValue<ICurrentSideProvider>().CurrentSide.IsSideIncluded(FittingSide.Left))
                ? leftSideContainer
                : rightSideContainer;

            // Adds this director as an IGenerateToneSequenceProvider export to the chosen
            // container, so parts resolved from that container later can import it. That includes
            // the section and accessory view models created below.
            AttributedModelServices.ComposeExportedValue<IGenerateToneSequenceProvider>(fittingSideContainer, this);

            List<ReportPageViewModel> pageViewModels = new List<ReportPageViewModel>();
            var configurationPanelViewModel = fittingSideContainer.GetExportedValue<ConfigurationPanelViewModel>();
            // The configuration panel view model is active only while the pages are built; the
            // finally block resets it even when a section or page lookup throws.
            List<FittingViewModel> fittingViewModels = new List<FittingViewModel> { configurationPanelViewModel };
            foreach (var viewModel in fittingViewModels)
            {
                viewModel.IsActive = true;
            }
            try
            {
                // Guide sections are added before accessory pages, so accessory pages always come
                // after the last section page.
                AddDynamicSections(pageViewModels.Add, fittingSideContainer, availableContentArea);
                AddWirelessAccessoryPages(pageViewModels.Add, fittingSideContainer);
            }
            finally
            {
                foreach (var viewModel in fittingViewModels)
                {
                    viewModel.IsActive = false;
                }
            }
            return pageViewModels;
        }

        /// <summary>
        /// Lays out sections in a fixed order, paginated by measurement. Each section is appended
        /// to the current panel and measured with unbounded height. When less than 10 units of
        /// height would remain, the section is taken off, the panel is emitted as a page, and the
        /// section starts a fresh panel. Example: with a 1000-unit area, a panel measuring 995
        /// leaves 5, which is below 10, so that section moves to the next page.
        /// </summary>
        private void AddDynamicSections(Action<ReportPageViewModel> addPageViewModel, CompositionContainer container, Size availableContentArea)
        {
            List<StackPanel> panels;
            panels = new List<StackPanel>();
            panels.Add(new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                Width = availableContentArea.Width,
            });
            // The local function reassigns this captured variable, so the final emit after the
            // last AddSection always sees the panel still being filled.
            var lastPanel = panels[panels.Count - 1];
            void AddSection(DeviceGuideSection section)
            {
                var sectionViewModel = GetSectionViewModel(section, container);
                // The view model is resolved and activated before the view is bound to it, so the
                // measurement below reflects its bound content.
                sectionViewModel.IsActive = true;
                var sectionView = GetSectionView(section);
                sectionView.DataContext = sectionViewModel;
                sectionView.Width = availableContentArea.Width;

                lastPanel.Children.Add(sectionView);
                // Infinite height makes DesiredSize report the panel's full natural height instead
                // of a clipped one; Arrange and UpdateLayout complete the layout pass before the
                // height check.
                lastPanel.Measure(new Size(availableContentArea.Width, Double.PositiveInfinity));
                lastPanel.Arrange(new Rect(0, 0, availableContentArea.Width, availableContentArea.Height));
                lastPanel.UpdateLayout();
                // The panel is emitted without its newest section. The moved section is not
                // measured again on the new panel, so a section taller than the page stays whole
                // on its own page.
                if (availableContentArea.Height - lastPanel.DesiredSize.Height < 10)
                {
                    lastPanel.Children.Remove(sectionView);
                    addPageViewModel(new ReportPageViewModel { Content = lastPanel });
                    panels.Add(new StackPanel
                    {
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Width = availableContentArea.Width,
                    });
                    lastPanel = panels[panels.Count - 1];
                    lastPanel.Children.Add(sectionView);
                }
            }

            // Seven sections are always added in this order. PhoneCompatibility and TipsForSuccess
            // appear only when their conditions hold, each at its fixed position in the sequence.
            AddSection(DeviceGuideSection.DeviceInformation);
            AddSection(DeviceGuideSection.UserControls);
            AddSection(DeviceGuideSection.ManualAlert);
            AddSection(DeviceGuideSection.Indicators);
            AddSection(DeviceGuideSection.Programs);
            AddSection(DeviceGuideSection.LowBattery);
            AddSection(DeviceGuideSection.MyZenrovio);
            if (_includePhoneCompatibility)
            {
                AddSection(DeviceGuideSection.PhoneCompatibility);
            }

            AddSection(DeviceGuideSection.ManagePhoneCalls);
            AddSection(DeviceGuideSection.T2RemoteControl);
            AddSection(DeviceGuideSection.HFTDRemoteControl);
            // Reads the tips from a new preferences facade. The tips section needs the constructor
            // flag and at least one tip marked Include with non-blank text; if every tip is
            // excluded or blank, the section is skipped even when the flag is set.
            var hasAny = new DeviceGuideTabUserPreferencesFacade().TipsForSuccess.Any(tip => tip.Include && !string.IsNullOrWhiteSpace(tip.Text));
            if (_includeTipsForSuccess && hasAny)
            {
                AddSection(DeviceGuideSection.TipsForSuccess);
            }

            // Emits the panel still being filled as the last guide page; it holds at least the
            // most recently added section.
            addPageViewModel(new ReportPageViewModel { Content = lastPanel });
        }

        /// <summary>
        /// Returns a new view on each call; the caller binds it to the matching view model. An
        /// unmapped enum value throws.
        /// </summary>
        private UserControl GetSectionView(DeviceGuideSection section)
        {
            switch (section)
            {
                case DeviceGuideSection.DeviceInformation:
                    return new DeviceInformationSectionView();
                case DeviceGuideSection.UserControls:
                    return new UserControlsSectionView();
                case DeviceGuideSection.ManualAlert:
                    return new ManualAlertSectionView();
                case DeviceGuideSection.Indicators:
                    return new IndicatorsSectionView();
                case DeviceGuideSection.Programs:
                    return new ProgramSectionView();
                case DeviceGuideSection.LowBattery:
                    return new LowBatterySectionView();
                case DeviceGuideSection.MyZenrovio:
                    return new MyZenrovioSectionView();
                case DeviceGuideSection.PhoneCompatibility:
                    return new PhoneCompatibilitySectionView();
                case DeviceGuideSection.ManagePhoneCalls:
                    return new ManagePhoneCallsSectionView();
                case DeviceGuideSection.T2RemoteControl:
                    return new T2RemoteControlSectionView();
                case DeviceGuideSection.HFTDRemoteControl:
                    return new HFTDRemoteControlSectionView();
                case DeviceGuideSection.TipsForSuccess:
                    return new TipsForSuccessSectionView();
                default:
                    throw new ArgumentOutOfRangeException(nameof(section), $"{nameof(GetSectionView)}: {section} is not mapped to a view.");
            }
        }

        /// <summary>
        /// Resolves the view model from the container chosen in GetPageViewModels, which also holds
        /// this director's tone-sequence export. An unmapped enum value throws.
        /// </summary>
        private DeviceGuideSectionViewModel GetSectionViewModel(DeviceGuideSection section, CompositionContainer container)
        {
            switch (section)
            {
                case DeviceGuideSection.DeviceInformation:
                    return container.GetExportedValue<DeviceInformationSectionViewModel>();
                case DeviceGuideSection.UserControls:
                    return container.GetExportedValue<UserControlsSectionViewModel>();
                case DeviceGuideSection.ManualAlert:
                    return container.GetExportedValue<ManualAlertSectionViewModel>();
                case DeviceGuideSection.Indicators:
                    return container.GetExportedValue<IndicatorsSectionViewModel>();
                case DeviceGuideSection.Programs:
                    return container.GetExportedValue<ProgramSectionViewModel>();
                case DeviceGuideSection.LowBattery:
                    return container.GetExportedValue<LowBatterySectionViewModel>();
                case DeviceGuideSection.MyZenrovio:
                    return container.GetExportedValue<MyZenrovioSectionViewModel>();
                case DeviceGuideSection.PhoneCompatibility:
                    return container.GetExportedValue<PhoneCompatibilitySectionViewModel>();
                case DeviceGuideSection.ManagePhoneCalls:
                    return container.GetExportedValue<ManagePhoneCallsSectionViewModel>();
                case DeviceGuideSection.T2RemoteControl:
                    return container.GetExportedValue<T2RemoteControlSectionViewModel>();
                case DeviceGuideSection.HFTDRemoteControl:
                    return container.GetExportedValue<HFTDRemoteControlSectionViewModel>();
                case DeviceGuideSection.TipsForSuccess:
                    return container.GetExportedValue<TipsForSuccessSectionViewModel>();
                default:
                    throw new ArgumentOutOfRangeException(nameof(section), $"{nameof(GetSectionViewModel)}: {section} is not mapped to a view model.");
            }
        }

        /// <summary>
        /// Each enabled accessory gets a whole page with no measurement. The view and view model
        /// are handed to the page separately, unlike sections, whose view's DataContext is set
        /// directly.
        /// </summary>
        private void AddWirelessAccessoryPages(Action<ReportPageViewModel> addPageViewModel, CompositionContainer container)
        {
            void AddPage(DeviceGuideWirelessAccessoryPage wirelessAccessoryPage)
            {
                addPageViewModel(new ReportPageViewModel
                {
                    Content = GetWirelessAccessoryView(wirelessAccessoryPage),
                    ContentViewModel = GetWirelessAccessoryViewModel(wirelessAccessoryPage, container),
                });
            }

            // An instrument counts as LE Audio when its virtual hearing aid exposes
            // IAccessoriesLEAudioFeature; a null VirtualHearingAid gives false through the ?.
            // operator.
            var isLeAudio = Controller.FittingModel.FittingInstruments.Either(
                (fi, side) => fi.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>() != null);
            // Pages are emitted in this fixed order: StarLink2, TV streamer, RemoteMicPlus, then
            // the remote mic and table mic pages.
            if (_includeStarLink2Remote) AddPage(DeviceGuideWirelessAccessoryPage.StarLink2RemoteControl);
            if (_includeTvStreamer) AddPage(DeviceGuideWirelessAccessoryPage.TVStreamer);
            if (_includeParisMfa) AddPage(DeviceGuideWirelessAccessoryPage.RemoteMicPlus);
            // The flag decides whether a remote mic page appears; isLeAudio picks which of the two
            // variants is used.
            if (_includeMiniRemoteMic)
            {
                if (isLeAudio)
                    AddPage(DeviceGuideWirelessAccessoryPage.LEAudioRemoteMic);
                else
                    AddPage(DeviceGuideWirelessAccessoryPage.MiniRemoteMic);
            }

            // Same choice as the remote mic: with LE Audio the table mic page is replaced by its
            // LE Audio variant.
            if (_includeNuanceTableMic)
            {
                if (isLeAudio)
                    AddPage(DeviceGuideWirelessAccessoryPage.LEAudioTableMic);
                else
                    AddPage(DeviceGuideWirelessAccessoryPage.NuanceTableMic);
            }
        }

        /// <summary>
        /// Returns a new page view on each call; an unmapped value throws.
        /// </summary>
        private UserControl GetWirelessAccessoryView(DeviceGuideWirelessAccessoryPage wirelessAccessoryPage)
        {
            switch (wirelessAccessoryPage)
            {
                case DeviceGuideWirelessAccessoryPage.StarLink2RemoteControl:
                    return new StarLink2RemoteControlPageView();
                case DeviceGuideWirelessAccessoryPage.TVStreamer:
                    return new TVStreamerPageView();
                case DeviceGuideWirelessAccessoryPage.RemoteMicPlus:
                    return new RemoteMicPlusPageView();
                case DeviceGuideWirelessAccessoryPage.LEAudioRemoteMic:
                    return new LEAudioRemoteMicPageView();
                case DeviceGuideWirelessAccessoryPage.MiniRemoteMic:
                    return new MiniRemoteMicPageView();
                case DeviceGuideWirelessAccessoryPage.LEAudioTableMic:
                    return new LEAudioTableMicPageView();
                case DeviceGuideWirelessAccessoryPage.NuanceTableMic:
                    return new NuanceTableMicPageView();
                default:
                    throw new ArgumentOutOfRangeException(nameof(wirelessAccessoryPage), $"{nameof(GetWirelessAccessoryView)}: {wirelessAccessoryPage} is not mapped to a view.");
            }
        }

        /// <summary>
        /// Resolves the page view model from the given side container; an unmapped value throws.
        /// </summary>
        private BinauralFittingViewModel GetWirelessAccessoryViewModel(DeviceGuideWirelessAccessoryPage wirelessAccessoryPage, CompositionContainer container)
        {
            switch (wirelessAccessoryPage)
            {
                case DeviceGuideWirelessAccessoryPage.StarLink2RemoteControl:
                    return container.GetExportedValue<StarLink2RemoteControlPageViewModel>();
                case DeviceGuideWirelessAccessoryPage.TVStreamer:
                    return container.GetExportedValue<TVStreamerPageViewModel>();
                case DeviceGuideWirelessAccessoryPage.RemoteMicPlus:
                    return container.GetExportedValue<RemoteMicPlusPageViewModel>();
                case DeviceGuideWirelessAccessoryPage.LEAudioRemoteMic:
                    return container.GetExportedValue<LEAudioRemoteMicPageViewModel>();
                case DeviceGuideWirelessAccessoryPage.MiniRemoteMic:
                    return container.GetExportedValue<MiniRemoteMicPageViewModel>();
                case DeviceGuideWirelessAccessoryPage.LEAudioTableMic:
                    return container.GetExportedValue<LEAudioTableMicPageViewModel>();
                case DeviceGuideWirelessAccessoryPage.NuanceTableMic:
                    return container.GetExportedValue<NuanceTableMicPageViewModel>();

                default:
                    throw new ArgumentOutOfRangeException(nameof(wirelessAccessoryPage), $"{nameof(GetWirelessAccessoryViewModel)}: {wirelessAccessoryPage} is not mapped to a view model.");
            }
        }

        /// <summary>
        /// Replaces the header captions with strings from the device guide translator, so they
        /// follow the audience and locale given to the constructor. The viewModels argument is not
        /// used.
        /// </summary>
        public override void BeforePrinting(IEnumerable<ReportPageViewModel> viewModels)
        {
            ReportHeaderViewModel.PatientNameHeader = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.S3484);
            ReportHeaderViewModel.DateOfBirthHeader = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.S3502);
            ReportHeaderViewModel.DateOfTestHeader = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.S3469);
            ReportHeaderViewModel.DateOfSessionHeader = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.S3472);
        }

        /// <summary>
        /// These interface members forward to the manager held in the fitting state, which is
        /// looked up on every access rather than cached.
        /// </summary>
        public IFeatureCommandExecutor ToneSequenceGenerator => GenerateToneSequenceManager.ToneSequenceGenerator;
        public void SetIndicatorGroupName(Side side, string indicatorGroupName) => GenerateToneSequenceManager.SetIndicatorGroupName(side, indicatorGroupName);
        public void SetIsVoice(Side side, bool isVoice) => GenerateToneSequenceManager.SetIsVoice(side, isVoice);
        private GenerateToneSequenceManager GenerateToneSequenceManager => State.FittingDataManager.GenerateToneSequenceManager;

        /// <summary>
        /// Declaration order here does not set the report order; AddDynamicSections does.
        /// </summary>
        private enum DeviceGuideSection
        {
            DeviceInformation,
            UserControls,
            ManualAlert,
            Indicators,
            Programs,
            LowBattery,
            MyZenrovio,
            PhoneCompatibility,
            ManagePhoneCalls,
            T2RemoteControl,
            HFTDRemoteControl,
            TipsForSuccess
        }

        /// <summary>
        /// Declaration order does not set the page order; AddWirelessAccessoryPages does.
        /// </summary>
        private enum DeviceGuideWirelessAccessoryPage
        {
            StarLink2RemoteControl,
            TVStreamer,
            RemoteMicPlus,
            LEAudioRemoteMic,
            MiniRemoteMic,
            LEAudioTableMic,
            NuanceTableMic
        }
    }
}
