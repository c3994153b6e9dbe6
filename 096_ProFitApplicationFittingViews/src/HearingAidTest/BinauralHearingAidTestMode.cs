/*
 * Tracks a hearing aid test mode separately for the left and right sides and answers queries for
 * one side or for both together. SetMode and RemoveMode write each side that the given side value
 * includes. GetMode, ContainsMode and ShowSideIndicator read the two stored modes back, merging
 * them when both sides are asked for. Both sides start in the same initial mode.
 */
using System.Windows.Controls;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// The primary model structure for binaural versus monaural mode
    /// </summary>
    public class BinauralHearingAidTestMode
    {
        private readonly ProFit.Framework.Components.FittingSide _supportedSide;

        private HearingAidTestMode _leftMode;
        private HearingAidTestMode _rightMode;

        public BinauralHearingAidTestMode(HearingAidTestMode initialMode, ProFit.Framework.Components.FittingSide supportedSide)
        {
            this._leftMode = initialMode;
            this._rightMode = initialMode;
            this._supportedSide = supportedSide;
        }

        /// <summary>
        /// Each included side is logged and overwritten on its own, so a side value that includes
        /// both Left and Right puts both sides into the same mode.
        /// </summary>
        public void SetMode(ProFit.Framework.Components.FittingSide currentSide, HearingAidTestMode mode)
        {
            if (currentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Left))
            {
                Framework.Components.BasicLogManager.GetLogger(GetType()).Info($"Test Mode (Left) --> {mode}".MakeSummaryString());
                _leftMode = mode;
            }

            if (currentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Right))
            {
                Framework.Components.BasicLogManager.GetLogger(GetType()).Info($"Test Mode (Right) --> {mode}".MakeSummaryString());
                _rightMode = mode;
            }
        }

        /// <summary>
        /// A side goes back to Default only if its stored mode equals the mode being exited. For
        /// example, with left FullOnGain and right UserGain, removing UserGain for both sides
        /// resets only the right side. The exit is logged even when neither side changes.
        /// </summary>
        public void RemoveMode(ProFit.Framework.Components.FittingSide currentSide, HearingAidTestMode mode)
        {
            Framework.Components.BasicLogManager.GetLogger(GetType()).Info($"Test Mode ({mode}) --> Exited".MakeSummaryString());

            if (currentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Left) && (_leftMode == mode))
            {
                _leftMode = HearingAidTestMode.Default;
            }

            if (currentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Right) && (_rightMode == mode))
            {
                _rightMode = HearingAidTestMode.Default;
            }
        }

        /// <summary>
        /// For Binaural the two sides are merged. Equal modes return that mode. A side in Default
        /// defers to the other side. Two different non-default modes give Mixed. Any side value
        /// other than Left, Right or Binaural returns Unknown.
        /// </summary>
        public HearingAidTestMode GetMode(ProFit.Framework.Components.FittingSide currentSide)
        {
            if (currentSide == ProFit.Framework.Components.FittingSide.Left)
            {
                return _leftMode;
            }

            if (currentSide == ProFit.Framework.Components.FittingSide.Right)
            {
                return _rightMode;
            }

            if (currentSide == ProFit.Framework.Components.FittingSide.Binaural)
            {
                if (_leftMode == _rightMode)
                {
                    return _leftMode;
                }

                if (_leftMode == HearingAidTestMode.Default)
                {
                    return _rightMode;
                }

                if (_rightMode == HearingAidTestMode.Default)
                {
                    return _leftMode;
                }

                return HearingAidTestMode.Mixed;
            }

            return HearingAidTestMode.Unknown;
        }

        /// <summary>
        /// Returns true only in the Binaural view, for a single indicator side whose stored mode
        /// equals mode, and only while the two sides differ. For example, with left UserGain and
        /// right FullOnGain, the left indicator shows for UserGain but not for FullOnGain.
        /// </summary>
        public bool ShowSideIndicator(ProFit.Framework.Components.FittingSide currentSide, ProFit.Framework.Components.FittingSide indicatorSide, HearingAidTestMode mode)
        {
            if (currentSide != ProFit.Framework.Components.FittingSide.Binaural || !indicatorSide.IsSingleSide())
            {
                return false;
            }

            if ((indicatorSide == ProFit.Framework.Components.FittingSide.Left && _leftMode != mode)
                || (indicatorSide == ProFit.Framework.Components.FittingSide.Right && _rightMode != mode))
            {
                return false;
            }

            return _leftMode != _rightMode;
        }

        /// <summary>
        /// True if any included side holds the mode, so a query for both sides is true even when
        /// only one side is in that mode.
        /// </summary>
        public bool ContainsMode(HearingAidTestMode mode, ProFit.Framework.Components.FittingSide currentSide)
        {
            return (currentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Left) && _leftMode == mode) || (currentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Right) && _rightMode == mode);
        }
    }
}
