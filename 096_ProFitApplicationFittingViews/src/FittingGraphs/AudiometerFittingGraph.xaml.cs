/*
 * Turns mouse input on an audiometer graph into calls on the in-situ audiometer manager of the
 * FittingGraphViewModel held in DataContext. The wheel calls HandleUpArrow or HandleDownArrow.
 * Left and right clicks convert the pointer position to a frequency and level, snap both to the
 * allowed grid and update the primary in-situ curve. Every handler does nothing while
 * TalkToPatient is on. When CrosTransmitterSide differs from Side, each change is repeated on
 * OppositeInSituAudiometerManager if it exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for AudiometerFittingGraph.xaml
    /// </summary>
    public partial class AudiometerFittingGraph : UserControl
    {
        #region Properties

        /// <summary>
        /// Casts DataContext on every read, so it throws if the data context is not a
        /// FittingGraphViewModel.
        /// </summary>
        private bool IsTalkToPatient =>
            ((FittingGraphViewModel)DataContext).InSituAudiometerManager.TalkToPatient;

        #endregion

        #region Construction

        public AudiometerFittingGraph()
        {
            InitializeComponent();
        }

        #endregion

        #region Graph Interaction Events

        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.IsTalkToPatient)
                return;

            // Marking the preview event handled keeps the wheel from also scrolling ancestors;
            // while talking to the patient, the event is left unhandled and passes on.
            e.Handled = true;

            var context = (FittingGraphViewModel)DataContext;

            // A Delta of zero falls to the down branch.
            if (e.Delta > 0)
            {
                context.InSituAudiometerManager.HandleUpArrow();

                if (context.CrosTransmitterSide != context.Side)
                    context.OppositeInSituAudiometerManager?.HandleUpArrow();
            }
            else
            {
                context.InSituAudiometerManager.HandleDownArrow();
                if (context.CrosTransmitterSide != context.Side)
                {
                    context.OppositeInSituAudiometerManager?.HandleDownArrow();
                }
            }
        }

        private void _graphControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsTalkToPatient)
                return;

            var context = (FittingGraphViewModel)DataContext;

            // Conver MouseLeftButtonDown to corresponding frequecy and level
            Point graphPoint = e.GetPosition(_graphControl);
            // Subtracting the control's margins makes the pixel offsets relative to the plot area
            // before they are converted to axis units.
            double frequency = _graphControl.XAxis.FromPix((graphPoint.X - _graphControl.LeftMargin));
            double level = _graphControl.YAxis.FromPix(graphPoint.Y - _graphControl.TopMargin)
                + _graphControl.VpOffset - _graphControl.YAxisData.Min;

            // Round to nearest available frequency & level
            int freq = RoundToNearestValidFrequency(frequency);
            double lev = RoundToNearestValidLevel(level);

            InSituAudiometerManager inSituAudiometerManager = context.InSituAudiometerManager;
            FittingCurve inSituCurve = inSituAudiometerManager.GetPrimaryInSituCurve();

            // A point outside the presentation range is still accepted when the primary curve
            // already holds exactly this frequency and level.
            if (inSituAudiometerManager.IsPointWithinPresentationRange(freq, lev)
                    || (inSituCurve != null && inSituCurve.ContainsKey(freq) && inSituCurve[freq] == lev))
            {
                inSituAudiometerManager.UpdatePointOnPrimaryInSituCurve(freq, lev);

                if (context.CrosTransmitterSide != context.Side)
                {
                    context.OppositeInSituAudiometerManager?.UpdatePointOnPrimaryInSituCurve(freq, lev);
                }
            }
        }

        /// <summary>
        /// Snaps to the nearest multiple of 5. Math.Round uses banker's rounding, so 12.4 gives 10
        /// and 12.6 gives 15, while ties go to the even multiple: 12.5 gives 10 and 17.5 gives 20.
        /// </summary>
        private double RoundToNearestValidLevel(double level)
        {
            return Math.Round(level / 5) * 5;
        }

        /// <summary>
        /// Picks the standard frequency whose band contains the value, with band edges at the
        /// geometric midpoint of neighbouring frequencies. For example, 180 is above
        /// sqrt(125*250)≈176.8 and below sqrt(250*500)≈353.6, so it returns 250. Values under 176.8
        /// give 125, and anything from about 6928 upward gives 8000.
        /// </summary>
        private int RoundToNearestValidFrequency(double frequency)
        {
            if (frequency < GetVisualMidpoint(125, 250))
                return 125;
            else if (frequency < GetVisualMidpoint(250, 500))
                return 250;
            else if (frequency < GetVisualMidpoint(500, 750))
                return 500;
            else if (frequency < GetVisualMidpoint(750, 1000))
                return 750;
            else if (frequency < GetVisualMidpoint(1000, 1500))
                return 1000;
            else if (frequency < GetVisualMidpoint(1500, 2000))
                return 1500;
            else if (frequency < GetVisualMidpoint(2000, 3000))
                return 2000;
            else if (frequency < GetVisualMidpoint(3000, 4000))
                return 3000;
            else if (frequency < GetVisualMidpoint(4000, 6000))
                return 4000;
            else if (frequency < GetVisualMidpoint(6000, 8000))
                return 6000;
            else
                return 8000;
        }

        /// <summary>
        /// The geometric mean lies halfway between a and b on a logarithmic scale; an arithmetic
        /// mean would shift each band edge toward the higher frequency.
        /// </summary>
        private double GetVisualMidpoint(double a, double b)
        {
            return Math.Sqrt(a * b);
        }

        private void _graphControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsTalkToPatient)
                return;

            var context = (FittingGraphViewModel)DataContext;

            // Convert PreviewMouseRightButtonDown to corresponding frequency and level
            Point graphPoint = e.GetPosition(_graphControl);
            double frequency = _graphControl.XAxis.FromPix(graphPoint.X - _graphControl.LeftMargin);
            double level = _graphControl.YAxis.FromPix(graphPoint.Y - _graphControl.TopMargin)
                + _graphControl.VpOffset - _graphControl.YAxisData.Min;

            // Round to nearest available frequency & level
            int freq = RoundToNearestValidFrequency(frequency);
            double lev = RoundToNearestValidLevel(level);

            InSituAudiometerManager inSituAudiometerManager = context.InSituAudiometerManager;

            // Unlike the left click, this only passes on points the primary curve already
            // contains, so a right click acts only on existing points.
            if (inSituAudiometerManager.PrimaryCurveContainsPoint(freq, lev))
            {
                inSituAudiometerManager.UpdatePointOnPrimaryInSituCurve(freq, lev);

                if (context.CrosTransmitterSide != context.Side)
                {
                    context.OppositeInSituAudiometerManager?.UpdatePointOnPrimaryInSituCurve(freq, lev);
                }
            }
        }

        #endregion
    }
}
