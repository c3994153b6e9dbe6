using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections;
using ProFit.Framework.Components;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.DeviceGuide
{
    /// <summary>
    /// The device guide (096 Reports/DeviceGuide) that File > Print builds for the fitted aids.
    /// </summary>
    public class DeviceGuideTests
    {
        /// <summary>
        /// The indicators section asks whether the aids have volume indicators enabled; an aid whose product has no
        /// indicators feature has none (it threw, and the section could not be built).
        /// </summary>
        [Fact]
        public void AnAidWithoutAnIndicatorsFeatureHasNoVolumeIndicatorsEnabled()
        {
            var instrument = Answers.Create<IFittingInstrument>(("get_VirtualHearingAid", _ => Answers.Create<IVirtualHearingAid>()));
            Assert.False(AudibleIndicatorsSubSectionViewModelBase.DeviceHasVolumeIndicatorsEnabled(new Pair<IFittingInstrument>(instrument, instrument)));
        }
    }
}
