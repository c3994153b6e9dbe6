using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using Xunit;

namespace ProFit.Tests.Communications
{
    public class CommunicationsTests
    {
        /// <summary>The user's answer to "keep reconnecting?", as the communications UI gives it.</summary>
        private sealed class RetryHandler : IDefaultReconnectionPlanRetryHandler
        {
            public readonly List<(bool initial, FittingSide side)> Asked = new();

            public bool Answer { get; set; } = true;

            public bool ShouldRetryReconnection(bool isInitialAttempt, FittingSide side, CancellationToken cancellationToken)
            {
                Asked.Add((isInitialAttempt, side));
                return Answer;
            }
        }

        /// <summary>The device model's side of the plan hand-over.</summary>
        private sealed class PlanManager : IReconnectionPlanManager
        {
            public IReconnectHearingAidPlan ReconnectionPlan { get; private set; }

            public bool RestoredDefault { get; private set; }

            public void UseAlternateReconnectionPlan(IReconnectHearingAidPlan plan) => ReconnectionPlan = plan;

            public void RestoreDefaultReconnectionPlan() => RestoredDefault = true;

            public event EventHandler ReconnectionPlanChanged { add { } remove { } }

            public bool IsPerformingSilentReconnect => false;
        }

        [Fact]
        public async Task DefaultPlanAsksTheUserOnceAsInitialAttemptPerReconnectCycleAndReportsThePendingRetry()
        {
            var handler = new RetryHandler();
            var plan = new DefaultReconnectHearingAidPlan(Side.Right, handler);

            plan.FireReconnectingEvent();
            Assert.False(plan.NotifyOnReconnectCompleted);
            var first = await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);
            handler.Answer = false;
            var second = await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);
            plan.FireReconnectingEvent();
            await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);

            Assert.Equal((true, FittingConnectionStatus.DisconnectedRecoverable), first);
            Assert.Equal((false, FittingConnectionStatus.Connected), second);
            Assert.Equal(new[] { (true, FittingSide.Right), (false, FittingSide.Right), (true, FittingSide.Right) }, handler.Asked);
            Assert.True(plan.NotifyOnReconnectCompleted);
        }

        [Fact]
        public async Task DefaultPlanStopsWithoutAskingOnceCancelledAndServesOneSideOnly()
        {
            var handler = new RetryHandler();
            var plan = new DefaultReconnectHearingAidPlan(Side.Left, handler);

            var result = await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, new CancellationToken(true));

            Assert.False(result.Retry);
            Assert.Empty(handler.Asked);
            Assert.Throws<ArgumentOutOfRangeException>(() => new DefaultReconnectHearingAidPlan(Side.Both, handler));
        }

        [Fact]
        public async Task SilentPlanGovernsOneRoundThenHandsOverToTheNextPlanOrTheDefault()
        {
            var manager = new PlanManager();
            var next = new DoNotReconnectPlan();

            var handingOver = await new SilentReconnectionPlan(manager, 0, nextReconnectHearingAidPlan: next)
                .ShouldContinueToReconnectAsync(FittingConnectionStatus.PermanentlyDisconnected, default);
            Assert.Same(next, manager.ReconnectionPlan);
            Assert.False(manager.RestoredDefault);
            Assert.Equal((true, FittingConnectionStatus.LiveDisconnectedMode), handingOver);

            await new SilentReconnectionPlan(manager, 0).ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);
            Assert.True(manager.RestoredDefault);

            Assert.Equal((false, FittingConnectionStatus.PermanentlyDisconnected),
                await next.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default));
        }
    }
}
