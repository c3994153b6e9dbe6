using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Runtime.CompilerServices;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using Xunit;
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
    }
}
