/*
 * Checks that the left instrument's gain-margin picker, built from the simulated settings
 * provider, offers one option per simulated result and starts on LikelyStable.
 */
using System;
using System.Linq;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;
using ProFit.Application.FittingViews.FeedbackCanceller;
using Xunit;

namespace ProFit.Tests.FeedbackCanceller
{
    public class SimulatedFeedbackCancellerTests
    {
        [Fact]
        public void PickerOffersEverySimulatedResult()
        {
            var picker = SimulatedMonauralFbcSettingsViewModel.CreatePickerForInstrument(
                PRINOZO.Common.ComponentFramework.Data.Side.Left, new SimulatedMonauralFbcSettingsProvider(), null);

            // Counting the enum ties the option count to it, so a new result value without an
            // option fails here.
            Assert.Equal(Enum.GetValues(typeof(SimulatedTalnomexResultType)).Length, picker.GainMarginOptions.Count());
            Assert.Equal(SimulatedTalnomexResultType.LikelyStable, picker.SelectedGainMargin.Item);
        }
    }
}
