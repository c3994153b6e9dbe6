using System.Collections.Generic;
using System.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Tinnitus;
using ProFit.Application.FittingViews.Tinnitus.TableControl;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.TableView
{
    /// <summary>
    /// The fitting tables' selection (096 TableView) as the tinnitus table builds it over an aid's tinnitus channels.
    /// </summary>
    public class TableViewTests
    {
        /// <summary>
        /// Six channels in three groups of two, one group to each group of groups: the groups of groups are numbered
        /// in order (the second one took the first one's number).
        /// </summary>
        [Fact]
        public void EachGroupOfGroupsGetsItsOwnIndex()
        {
            var channels = Enumerable.Range(0, 6).Select(i => Answers.Create<IProductChannel>(("get_Index", _ => i), ("get_DisplayCenterFrequency", _ => 500 * (i + 1)))).ToList();
            var configuration = Answers.Create<IChannelConfiguration>(("get_TinnitusProductChannels", _ => channels));
            var aid = Answers.Create<IVirtualHearingAid>(("get_ChannelConfiguration", _ => configuration));
            var instrument = Answers.Create<IFittingInstrument>(("get_VirtualHearingAid", _ => aid));

            var manager = new TinnitusSelectionManager(instrument, new List<int> { 2, 2, 2 }, new List<string> { "Low", "Mid", "High" },
                new List<int> { 1, 1, 1 }, TinnitusCuesMediator.Instance);

            Assert.Equal(new[] { 0, 1, 2 }, manager.AllGogSelectionInfos.Select(gog => gog.Index));
        }
    }
}
