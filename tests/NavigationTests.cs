using ProFit.Application.MVC;
using Xunit;

namespace ProFit.Tests.Navigation
{
    /// <summary>
    /// The fitting navigation (105's NavViewModel as 042's ProFitView makes it). Its workflows and menu buttons need WPF to be
    /// made (each button wraps its command in a command that takes WPF's dispatcher): followed in the code; the automation ids
    /// its menu buttons get run here.
    /// </summary>
    public class NavigationTests
    {
        // Each fitting menu button's automation id is its view's description, also where another version's name of the same
        // view stands beside it (Initial, Programs, Duplicate, DataLogging, Tinnitus, SessionNotesQuickEntry, Documents).
        [Fact]
        public void AMenuButtonsAutomationIdIsItsViewsDescriptionWhateverOtherNamesTheViewHas()
        {
            Assert.Equal("NavMenuItem_QuickFit", FittingViewId.QuickFit.ToAutomationId());
            Assert.Equal("NavMenuItem_Memories", FittingViewId.Memories.ToAutomationId());
            Assert.Equal("NavMenuItem_Indicators", FittingViewId.Indicators.ToAutomationId());
            Assert.Equal("NavMenuItem_Data Log", FittingViewId.DataLog.ToAutomationId());
            Assert.Equal("NavMenuItem_Tinnitus", FittingViewId.TinnitusAccordion.ToAutomationId());
            Assert.Equal("NavMenuItem_Session Notes", FittingViewId.SessionNotes.ToAutomationId());
            Assert.Equal("NavMenuItem_Surveys", FittingViewId.Surveys.ToAutomationId());
        }
    }
}
