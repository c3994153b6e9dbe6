/*
 * Fronts one Audiometer for callers that work with fitting sides and connection state. The
 * constructor creates the audiometer and subscribes to its five events, re-raising each to
 * subscribers held in WeakMulticastDelegate fields with the manager as sender. Unless the caller
 * marks the presentation as simulated, play calls first check the instrument's last connection
 * status. When it is down they force live-disconnected mode and return false; otherwise they
 * forward to the audiometer. Dispose unsubscribes, disposes and drops the audiometer, after which
 * the forwarding methods have no instance to call.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using Shared.Framework.Components;

namespace ProFit.Framework.Communications.Audiometer
{
    public class AudiometerManager : IAudiometerManager, IDisposable
    {
        private ICommunicationsManager? _communicationsManager;
        private IAudiometer? _audiometer;
        /// <summary>
        /// Each field backs the public event of the matching name and is updated by reference
        /// through WeakMulticastDelegate.Add and Remove.
        /// </summary>
        private WeakMulticastDelegate<TonePresentationEventHandler>? _tonesStarting;
        private WeakMulticastDelegate<TonePresentationEventHandler>? _tonesFinished;
        private WeakMulticastDelegate<SingleTonePresentationEventHandler>? _toneStarting;
        private WeakMulticastDelegate<SingleTonePresentationEventHandler>? _toneFinished;
        private WeakMulticastDelegate<CommunicationFailureEventHandler>? _communicationFailureOccured;

        internal AudiometerManager(ICommunicationsManager communicationsManager)
        {
            this._audiometer = new Audiometer(communicationsManager);
            this._communicationsManager = communicationsManager;
            // The same five subscriptions are removed in Dispose before the audiometer is
            // disposed.
            this._audiometer.ToneStarting += this.OnToneStarting;
            this._audiometer.ToneFinished += this.OnToneFinished;
            this._audiometer.TonesStarting += this.OnTonesStarting;
            this._audiometer.TonesFinished += this.OnTonesFinished;
            this._audiometer.CommunicationFailureOccurred += this.OnCommunicationFailureOccurred;
        }

        [WeakEvent(nameof(_tonesStarting))]
        public event TonePresentationEventHandler? TonesStarting
        {
            add => WeakMulticastDelegate<TonePresentationEventHandler>.Add(ref this._tonesStarting, value);
            remove => WeakMulticastDelegate<TonePresentationEventHandler>.Remove(ref this._tonesStarting, value);
        }
        private void OnTonesStarting(object sender, TonePresentationEventArgs e)
        {
            // Replaces the audiometer as sender with this manager, so subscribers see the manager;
            // the event args pass through unchanged.
            this._tonesStarting?.Invoke.Invoke(this, e);
        }

        [WeakEvent(nameof(_tonesFinished))]
        public event TonePresentationEventHandler? TonesFinished
        {
            add => WeakMulticastDelegate<TonePresentationEventHandler>.Add(ref this._tonesFinished, value);
            remove => WeakMulticastDelegate<TonePresentationEventHandler>.Remove(ref this._tonesFinished, value);
        }
        private void OnTonesFinished(object sender, TonePresentationEventArgs e)
        {
            this._tonesFinished?.Invoke.Invoke(this, e);
        }

        [WeakEvent(nameof(_toneStarting))]
        public event SingleTonePresentationEventHandler? ToneStarting
        {
            add => WeakMulticastDelegate<SingleTonePresentationEventHandler>.Add(ref this._toneStarting, value);
            remove => WeakMulticastDelegate<SingleTonePresentationEventHandler>.Remove(ref this._toneStarting, value);
        }
        private void OnToneStarting(object sender, SingleTonePresentationEventArgs e)
        {
            this._toneStarting?.Invoke.Invoke(this, e);
        }

        [WeakEvent(nameof(_toneFinished))]
        public event SingleTonePresentationEventHandler? ToneFinished
        {
            add => WeakMulticastDelegate<SingleTonePresentationEventHandler>.Add(ref this._toneFinished, value);
            remove => WeakMulticastDelegate<SingleTonePresentationEventHandler>.Remove(ref this._toneFinished, value);
        }
        private void OnToneFinished(object sender, SingleTonePresentationEventArgs e)
        {
            this._toneFinished?.Invoke.Invoke(this, e);
        }

        [WeakEvent(nameof(_communicationFailureOccured))]
        public event CommunicationFailureEventHandler? CommunicationFailureOccurred
        {
            add => WeakMulticastDelegate<CommunicationFailureEventHandler>.Add(ref this._communicationFailureOccured, value);
            remove => WeakMulticastDelegate<CommunicationFailureEventHandler>.Remove(ref this._communicationFailureOccured, value);
        }
        private void OnCommunicationFailureOccurred(object sender, CommunicationFailureEventArgs e)
        {
            this._communicationFailureOccured?.Invoke.Invoke(this, e);
        }

        /// <inheritdoc />
        public SweepSpeed SweepSpeed { get; set; }
        /// <inheritdoc />
        public bool Simulated
        {
            // Write-only; forwards to the audiometer while one exists and is ignored after
            // Dispose.
            set
            {
                if (this._audiometer != null)
                {
                    this._audiometer.Simulated = value;
                }
            }
        }

        /// <inheritdoc />
        public bool IsHearingAidAttachedWhichGeneratesTones(FittingSide side)
        {
            // Binaural requires both sides to be attached and tone-capable; both sides are queried
            // even when the right one already answered false, so each can raise its own failure
            // event.
            if (side == FittingSide.Binaural)
            {
                bool isLeftHaAttachedAndSupportsTones = false;
                bool isRightHaAttachedAndSupportsTones = this._audiometer.IsHearingAidAttachedWhichGeneratesTones(Side.Right);
                isLeftHaAttachedAndSupportsTones = this._audiometer.IsHearingAidAttachedWhichGeneratesTones(Side.Left);
                return isRightHaAttachedAndSupportsTones && isLeftHaAttachedAndSupportsTones;
            }
            // Other fitting sides are mapped to a single Side by SideConversions.ToSide.
            return this._audiometer.IsHearingAidAttachedWhichGeneratesTones(
                SideConversions.ToSide(side));
        }

        /// <inheritdoc />
        public bool IsHearingAidAttachedWhichGeneratesTones(Side side)
        {
            return this._audiometer.IsHearingAidAttachedWhichGeneratesTones(side);
        }

        /// <inheritdoc />
        public async Task<bool> StartPlayingToneAsync(bool simulated, Side side, int frequency, double level, bool pulse, AudiometerLevelUnit audiometerLevelUnit)
        {
            // The simulated argument only skips this connection check; whether tasks are really
            // sent depends on the audiometer's own Simulated flag, set through the Simulated
            // property.
            if (!simulated && !this._communicationsManager!.GetLastInstrumentConnectionStatus(side))
            {
                // A lost connection switches the communications manager into live-disconnected
                // mode for that side, and no tone is attempted.
                this._communicationsManager.ForceLiveDisconnectedMode(side);
                return false;
            }

            return await this._audiometer!.StartPlayingToneAsync(
                       side,
                       frequency,
                       level,
                       pulse,
                       audiometerLevelUnit);
        }

        /// <inheritdoc />
        public async Task StopToneAsync()
        {
            // Like the other forwarding methods, this must not be called after Dispose, when
            // _audiometer is null.
            await this._audiometer!.StopToneAsync();
        }

        /// <inheritdoc />
        public async Task<bool> StartPlayingTonesAsync(bool simulated, Side side, int[] frequencies, double[] levels, SweepSpeed sweepSpeed, AudiometerLevelUnit audiometerLevelUnit)
        {
            // Same connection gate as StartPlayingToneAsync; a disconnected instrument stops the
            // sequence before TonesStarting is raised.
            if (!simulated && !this._communicationsManager!.GetLastInstrumentConnectionStatus(side))
            {
                this._communicationsManager.ForceLiveDisconnectedMode(side);
                return false;
            }

            return await this._audiometer!.StartPlayingTonesAsync(
                       side,
                       frequencies,
                       levels,
                       sweepSpeed,
                       audiometerLevelUnit);
        }

        /// <inheritdoc />
        public void StopTones()
        {
            this._audiometer!.StopTones();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call finds _audiometer null and does nothing; isDisposing is not consulted, so
        /// the same cleanup runs from any caller.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (this._audiometer != null)
            {
                this._audiometer.ToneStarting -= this.OnToneStarting;
                this._audiometer.ToneFinished -= this.OnToneFinished;
                this._audiometer.TonesStarting -= this.OnTonesStarting;
                this._audiometer.TonesFinished -= this.OnTonesFinished;
                this._audiometer.CommunicationFailureOccurred -= this.OnCommunicationFailureOccurred;
                this._audiometer.Dispose();
                this._audiometer = null;
            }
        }
    }
}
