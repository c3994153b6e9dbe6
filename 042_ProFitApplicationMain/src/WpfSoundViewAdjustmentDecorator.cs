/*
 * Ties curve interaction to whether the real-time presentation service is running. While it runs,
 * handles are hidden, the hover cursor is an arrow, and selection and hover requests are ignored.
 * While it is stopped, handles stay visible and the cursor is the vertical-scroll cursor. Decorate
 * subscribes to RealTimeViewRunningChanged, and the handler reapplies handles and cursor on each
 * change. With no RealTimePresentationMediator, selection and hover are refused and the cursor is
 * an arrow.
 */
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Patterns;
using System;
using ProFit.Framework.Components;
using System.Collections.Generic;

namespace ProFit.Application.Main
{
    public class WpfSoundViewAdjustmentDecorator : WpfResponseCurvePanelAdjustmentDecoratorBase
    {
        public WpfSoundViewAdjustmentDecorator(FittingGraphViewModel leftVM, FittingGraphViewModel rightVM,
            ProFitFittingController controller, WPFMainGraphDecorator mainGraphDecorator, VisualCuesMediatorManager visualCuesMediatorManager) :
            base(leftVM, rightVM, controller, mainGraphDecorator, visualCuesMediatorManager)
        {
        }

        public override void Decorate()
        {
            base.Decorate();
            // Runs after base Decorate, so the AlwaysShowHandles value set below replaces the
            // base's false.
            if (Controller.RealTimePresentationMediator != null)
            {
                Controller.RealTimePresentationMediator.RealTimeViewRunningChanged += OnRealTimeViewRunningChanged;
            }

            //Only display the handles if realtime is off
            if (Controller.RealTimePresentationMediator != null)
            {
                ForAllResponseCurvesOnAllSides((curveVM) =>
                    {
                            curveVM.AlwaysShowHandles = !Controller.RealTimePresentationMediator.RealTimeServiceIsRunning;
                        
                    });
            }

            // The base has just set the vertical-scroll cursor on every curve, so this call
            // decides the final cursor.
            SetCursorBasedOnPausedState();
        }

        public override void UnDecorate()
        {
            if (Controller.RealTimePresentationMediator != null)
            {
                // Unsubscribed first, so a later running-state change cannot turn handles back on
                // after the reset below.
                Controller.RealTimePresentationMediator.RealTimeViewRunningChanged -= OnRealTimeViewRunningChanged;
            }

            ForAllResponseCurvesOnAllSides((curveVM) => { curveVM.AlwaysShowHandles = false;  });
 
            base.UnDecorate();
        }

        public override bool SetSelectedIndices(CurveInputLevel lvl, List<int> selectedIndices, FittingSide setFromSide)
        {
            // False when there is no mediator or the service is running. The base call, which
            // changes mediator selections, happens only when the service is stopped.
            return Controller.RealTimePresentationMediator != null && !Controller.RealTimePresentationMediator.RealTimeServiceIsRunning && base.SetSelectedIndices(lvl, selectedIndices, setFromSide);
        }

        public override void OnMouseEnterCurve(FittingSide setFromSide, CurveInputLevel lvl)
        {
            // Hover state on the mediator changes only while the service is stopped.
            if (Controller.RealTimePresentationMediator != null  && !Controller.RealTimePresentationMediator.RealTimeServiceIsRunning)
            {
                base.OnMouseEnterCurve(setFromSide, lvl);
            }
        }

        public override void OnMouseLeaveCurve(FittingSide setFromSide, CurveInputLevel lvl)
        {
            if (Controller.RealTimePresentationMediator != null && !Controller.RealTimePresentationMediator.RealTimeServiceIsRunning)
            {
                base.OnMouseLeaveCurve(setFromSide, lvl);
            }
        }

        /// <summary>
        /// Runs on every running-state change and reapplies both handle visibility and cursor.
        /// </summary>
        private void OnRealTimeViewRunningChanged(object sender, EventArgs e)
        {
            ForAllResponseCurvesOnAllSides((curveVM) =>
            {
                    if (Controller.RealTimePresentationMediator != null)
                    {
                        curveVM.AlwaysShowHandles = !Controller.RealTimePresentationMediator.RealTimeServiceIsRunning;
                    }
            });

            SetCursorBasedOnPausedState();
        }

        /// <summary>
        /// For example, while the service is running, paused is false and each curve gets the arrow
        /// cursor; once it stops, each curve gets the vertical-scroll cursor.
        /// </summary>
        private void SetCursorBasedOnPausedState()
        {
            //Only show scroll cursors if realtime is off
            if (Controller.RealTimePresentationMediator == null)
            {
                ForAllResponseCurvesOnAllSides((curveVM) =>
                {
                        curveVM.HoverCursor = Cursors.Arrow;
                });

                return;
            }

            var paused = !Controller.RealTimePresentationMediator.RealTimeServiceIsRunning;

            ForAllResponseCurvesOnAllSides((curveVM) =>
                {
                        curveVM.HoverCursor = paused ? Cursors.ScrollNS : Cursors.Arrow;
                });
        }
    }
}
