using System.Runtime.CompilerServices;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Directors.Wpf;
using Xunit;

namespace ProFit.Tests.FittingGraphs
{
    /// <summary>
    /// The fitting graphs' view model as the directors hand it their graph type. The directors make WPF graphs in their
    /// constructors: the graph type one answers is read here from a director made without them.
    /// </summary>
    public class FittingGraphTests
    {
        // The tinnitus wizard's graphs know they are the wizard's, so a click on them keeps the wizard's band selection.
        [Fact]
        public void TheTinnitusWizardsGraphIsTheWizardGraph()
        {
            var director = (TinnitusFittingWizardDirector)RuntimeHelpers.GetUninitializedObject(typeof(TinnitusFittingWizardDirector));
            var graph = (FittingGraphViewModel)RuntimeHelpers.GetUninitializedObject(typeof(FittingGraphViewModel));
            graph.CurrentGraphTypeProvider = director;

            Assert.True(graph.IsTinnitusWizardGraph);
        }

        // Hovered while the screen hid the settings: when the screen allows them again, the shown text is read anew.
        [Fact]
        public void CurrentSettingsTextIsReadAgainWhenTheScreenAllowsItWhileHovered()
        {
            var settings = (CurrentSettingsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(CurrentSettingsViewModel));
            settings.CurrentScreenSupportsCurrentSettings = false;
            settings.IsHovering = true;
            Assert.Equal("", settings.Value);
            var raised = new System.Collections.Generic.List<string>();
            settings.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

            settings.CurrentScreenSupportsCurrentSettings = true;

            Assert.True(settings.ShowSettings);
            Assert.Contains(nameof(CurrentSettingsViewModel.Value), raised);
        }
    }
}
