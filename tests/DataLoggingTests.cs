/*
 * Checks that a side whose hearing aid has no volume control shows none in its data log entry,
 * even when the log's memory holds a valid average volume position of 3.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.DataLogging;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.DataLogging
{
    /// <summary>
    /// The data logging view's volume entry, made as 096 DataLoggingViewModel (CreateSingleSideVolumeControlData) makes it
    /// for a side whose log has a memory.
    /// </summary>
    public class DataLoggingTests
    {
        [Fact]
        public void VolumeEntryOfAnAidWithoutVolumeControlShowsNoControl()
        {
            // Only the aid and the left side are answered, and the aid is made with no members
            // answered.
            var instrument = Answers.Create<IFittingInstrument>(("get_VirtualHearingAid", _ => Answers.Create<IVirtualHearingAid>()),
                ("get_Side", _ => Side.Left));
            var memory = Answers.Create<IDataLogServicePreset>(("get_IsVolumeControlPositionValid", _ => true),
                ("get_AverageVolumeControlPosition", _ => 3));

            var volume = new UserVolumeData(instrument);
            volume.Refresh(memory);

            Assert.Equal(DataLogVolumeControlType.None, volume.CurrentVolumeControlType);
            // The average position 3 is not carried into the step when the aid has no control.
            Assert.Equal(0, volume.AverageStep);
        }
    }
}
