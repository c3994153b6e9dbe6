using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Runtime.CompilerServices;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main;
using ProFit.Application.MVC;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using Xunit;
using Answers = ProFit.Tests.FittingServices.FittingServicesTests.Answers;
using IIsActive = ProFit.Controls.General.WPF.IIsActive;

namespace ProFit.Tests.FittingComposition
{
    /// <summary>
    /// The fitting screens' MEF containers (042): each child container makes its parts from its own catalog, the data
    /// context service provider among them, and takes the fitting model from the parent, as
    /// ProFitFittingController.CreateFittingChildContainer joins them.
    /// </summary>
    public class FittingCompositionTests
    {
        private static CompositionContainer ChildContainer(CompositionContainer parent) =>
            new CompositionContainer(new TypeCatalog(typeof(DataContextServiceProvider)), parent);

        [Fact]
        public void EveryPartOfAChildContainerSharesOneProviderThatIsItsOwnInnerSideProvider()
        {
            using var parent = new CompositionContainer();
            parent.ComposeExportedValue((FittingModel)RuntimeHelpers.GetUninitializedObject(typeof(FittingModel)));
            using var container = ChildContainer(parent);
            using var other = ChildContainer(parent);

            var provider = container.GetExportedValue<DataContextServiceProvider>();

            Assert.Same(provider, container.GetExportedValue<IIsActive>());
            Assert.Same(provider, container.GetExportedValue<ICurrentSideProvider>());
            Assert.Same(provider, provider.CurrentSideProvider);
            // A report reads the side from its container's provider first (ReportDirector.BuildReportData), then a
            // report of a fixed side composes its own "InnerSideProvider" (DataLoggingDirector), which the provider imports.
            var otherProvider = other.GetExportedValue<ICurrentSideProvider>();
            Assert.NotSame(provider, otherProvider);
            var fixedSide = new DummySideProvider { CurrentSide = FittingSide.Binaural };
            other.ComposeExportedValue<ICurrentSideProvider>("InnerSideProvider", fixedSide);
            Assert.Same(otherProvider, other.GetExportedValue<IIsActive>());
            Assert.Same(fixedSide, ((DataContextServiceProvider)otherProvider).CurrentSideProvider);
        }

        // A live aid that verification finds disconnected (taken off the wire before feedback calibration or a live exit)
        // is put into live-disconnected mode, so nothing more is sent to it as if it were live.
        [Fact]
        public async Task ALiveAidFoundDisconnectedOnVerificationIsForcedIntoLiveDisconnectedMode()
        {
            var status = InstrumentConnectionStatus.Connected;
            var forced = new List<object>();
            var device = Answers.Create<IDeviceModel>(
                ("get_FittingConnectionStatusProvider", _ => Answers.Create<IFittingConnectionStatusProvider>(("get_FittingConnectionStatus", _ => FittingConnectionStatus.ConnectedInFitting))),
                ("get_InstrumentConnectionStatusProvider", _ => Answers.Create<IInstrumentConnectionStatusProvider>(("get_InstrumentConnectionStatus", _ => status),
                    ("VerifyInstrumentConnectionStatusAsync", _ => Task.FromResult(status = InstrumentConnectionStatus.NotConnected)))),
                ("get_VirtualHearingAid", _ => Answers.Create<PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid>()),
                ("get_MarketedHearingAidController", _ => Answers.Create<PRINOZO.App.HearingAid.IMarketedHearingAidController>()),
                ("get_IsCurrentlyConnectedInstrumentInFitting", _ => true),
                ("get_CommunicationsManager", _ => Answers.Create<ICommunicationsManager>(("ForceLiveDisconnectedMode", args => { forced.Add(args[0]); return null; }))));
            var instrument = Answers.Create<IFittingInstrument>(("get_Source", _ => FittingInstrumentSource.Live),
                ("get_Side", _ => PRINOZO.Common.ComponentFramework.Data.Side.Left));

            await new FittingInstrumentCommunicationsAdapter(null, instrument, device).ForceLiveDisconnectedModeIfCurrentlyNotLiveOnWireAsync();

            Assert.Equal(new object[] { PRINOZO.Common.ComponentFramework.Data.Side.Left }, forced);
        }
    }
}
