/*
 * Passes the shared AudiogramManager singleton's add, update and remove events on to subscribers
 * of this instance. The constructor attaches one handler to all three events, and that handler
 * raises AudiogramChanged with the same args and this watcher as sender. Until Dispose detaches
 * the handler, the singleton keeps a reference to the watcher and keeps forwarding to it.
 */
using System;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using Shared.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Helper class for the AudiogramManager.
    /// Allows to listen/watch/subscribe to AudiogramChange events
    /// for only the instance (as opposed to the globally static AudiogramManager)
    /// </summary>
    public class AudiogramChangeWatcher : IDisposable
    {
        /// <summary>
        /// The subscriber list is held here and changed only through the static Add and Remove
        /// helpers. It stays null until a first Add assigns it.
        /// </summary>
        private WeakMulticastDelegate<EventHandler<AudiogramEventArgs>> _audiogramChanged;

        public AudiogramChangeWatcher()
        {
            AudiogramManager.Instance.AudiogramAdded += AudiogramManager_AudiogramChanged;
            AudiogramManager.Instance.AudiogramUpdated += AudiogramManager_AudiogramChanged;
            AudiogramManager.Instance.AudiogramRemoved += AudiogramManager_AudiogramChanged;
        }


        #region AudiogramChanged
        /// <summary>
        /// Occurs when one or more of the audiograms changed in a side-specific manner.
        /// </summary>
        [WeakEvent("_audiogramChanged")]
        public event EventHandler<AudiogramEventArgs> AudiogramChanged
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
            add
            {
                // The field is passed by ref so the helper can replace the stored delegate
                // instance.
                WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Add(ref _audiogramChanged, value);
            }
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
            remove
            {
                WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Remove(ref _audiogramChanged, value);
            }
        }
        #endregion

        #region Dispose
        private bool _disposing;
        private bool _disposed;

        public void Dispose()
        {
            // Repeated calls do nothing. A call made while unsubscription is still running also
            // does nothing, because _disposing is set first.
            if (!_disposing && !_disposed)
            {
                _disposing = true;

                // The same handler has to be removed from each of the three events it was added to
                // in the constructor.
                AudiogramManager.Instance.AudiogramAdded -= AudiogramManager_AudiogramChanged;
                AudiogramManager.Instance.AudiogramUpdated -= AudiogramManager_AudiogramChanged;
                AudiogramManager.Instance.AudiogramRemoved -= AudiogramManager_AudiogramChanged;

                _disposed = true;
            }
        }
        #endregion

        #region Internal events handlers
        private void AudiogramManager_AudiogramChanged(object sender, AudiogramEventArgs args)
        {
            OnAudiogramChanged(args);
        }
        #endregion

        #region Invokers
        private void OnAudiogramChanged(AudiogramEventArgs args)
        {
            // When nobody has subscribed yet, the field is null and no event is raised.
            _audiogramChanged?.Invoke(this, args);
        }
        #endregion
    }
}
