/*
 * Supplies product selection with the current left and right audiograms and tells it when either
 * changes. The constructor starts from the office system's current audiogram for each side. After
 * that, a change watcher replaces the stored audiogram for each affected side and raises that
 * side's event. GetAirConductionThresholdsForSide reads from the stored pair, and Dispose detaches
 * from the watcher and disposes it, at most once.
 */
using System;

using ProFit.ProductSelection;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Provides the state of the audiograms from the fitting context.
    /// </summary>
    public class SelectionAudiogramProvider : IAudiogramChangedProvider, IDisposable
    {
        // The source whether to retrieve audiogram from
        private Pair<IAudiogram> _selectionAudiograms;

        // Used to know when the audiogram is changing
        private readonly AudiogramChangeWatcher _audiogramChangeWatcher =
            new AudiogramChangeWatcher();

        /// <summary>
        /// Raised only after the stored left audiogram has been replaced, so handlers read the new
        /// thresholds.
        /// </summary>
        public event EventHandler LeftAudiogramChanged;
        public event EventHandler RightAudiogramChanged;

        public SelectionAudiogramProvider()
        {
            _selectionAudiograms = new Pair<IAudiogram>(AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Left), AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Right));
            _audiogramChangeWatcher.AudiogramChanged += this.AudiogramWatcher_AudiogramChanged;
        }

        private void AudiogramWatcher_AudiogramChanged(object sender, AudiogramEventArgs e)
        {
            // One change can cover both sides; each is checked on its own, with left updated and
            // announced before right.
            if (e.Side.IsSideIncluded(FittingSide.Left))
            {
                _selectionAudiograms.Left = e.NewLeftAudiogram;

                LeftAudiogramChanged?.Invoke(this, EventArgs.Empty);
            }

            if (e.Side.IsSideIncluded(FittingSide.Right))
            {
                _selectionAudiograms.Right = e.NewRightAudiogram;

                RightAudiogramChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #region IAudiogramChangedProvider Members

        /// <inheritdoc/>
        public AudiogramSpectrum GetAirConductionThresholdsForSide(FittingSide side)
        {
            // Only a single side is accepted; Binaural or None throws instead of returning a
            // combined value.
            if (side != FittingSide.Left && side != FittingSide.Right)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Side {side} should be left or right for getting audiograms."));
            }
            // A side with no audiogram gives null rather than throwing.
            return _selectionAudiograms[side]?.AirConductionThresholds;
        }

        #endregion

        #region IDisposable Members

        private bool _disposing;
        private bool _disposed;

        /// <inheritdoc/>
        public void Dispose()
        {
            // Later calls return at once; _disposing is set before teardown, so a re-entrant call
            // during teardown also returns.
            if (_disposing || _disposed)
            {
                return;
            }
            _disposing = true;

            this._audiogramChangeWatcher.AudiogramChanged -= this.AudiogramWatcher_AudiogramChanged;
            this._audiogramChangeWatcher.Dispose();
            this._disposed = true;
        }

        #endregion
    }
}
