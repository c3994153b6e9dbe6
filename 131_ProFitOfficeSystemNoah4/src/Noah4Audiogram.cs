/*
 * Keeps one lazily created audiogram that loads the latest Noah audiogram and reloads it whenever
 * Noah reports an action update. Fetch compares the loaded XML with a static copy from the
 * previous fetch and sets a flag on a change or a failure; the update handler clears that flag and
 * raises a change event whose kind depends on the notification type. ResetInstance unsubscribes
 * and drops the instance, so the next Instance access builds and fetches a new one.
 */
using System.Globalization;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface.Noah4;

#nullable enable
namespace ProFit.OfficeSystem.Noah4
{
    class Noah4Audiogram : OfficeSystemAudiogram
    {
        private static Noah4Audiogram? _instance = null;
        private static object _instanceLock = new object();
        private bool _updateOccurred = false;
        private static string? _latestAudiogramXml = null;

#nullable disable
        private Noah4Audiogram()
        {
            Noah4Root.Instance.ActionUpdated += new Noah4Root.Noah4NotificationEventHandler(OnAudiogramChanged);
            Initialize();
            // Errors from the first fetch are swallowed, so Instance still returns an object even
            // when Noah has no audiogram to give.
            try {
                Fetch();
            } catch {
            }
        }

        public static Noah4Audiogram Instance {
            get {
                lock (_instanceLock) {
                    if (_instance == null) {
                        _instance = new Noah4Audiogram();
                    }
                    return _instance;
                }
            }
        }

        public static void ResetInstance()
        {
            lock (_instanceLock) {
                if (_instance != null) {
                    // Removing a newly built delegate works because removal matches on target and
                    // method, so the old instance stops receiving updates.
                    Noah4Root.Instance.ActionUpdated -= new Noah4Root.Noah4NotificationEventHandler(_instance.OnAudiogramChanged);
                    _instance = null;
                }
            }
        }

        public override void Fetch()
        {
            try {
                BasicLogManager.GetLogger(GetType()).Info("Finding latest Noah4 audiogram");
                Noah4Library.Instance.GetLatestAudiogram(this);
                BasicLogManager.GetLogger(GetType()).Info("Done Finding latest Noah4 audiogram");
            } catch  {
                // On failure the audiogram is cleared and marked as changed before the exception
                // is rethrown, so the update handler still raises an event.
                _updateOccurred = true;
                ResetAudiogram();
                throw;
            }

            if (Xml != null) {
                // _latestAudiogramXml is static and survives ResetInstance; a new instance whose
                // first fetch finds the same XML reports no change.
                if (_latestAudiogramXml != Xml.InnerXml.ToString(CultureInfo.InvariantCulture)) {
                    _updateOccurred = true;
                }
                _latestAudiogramXml = Xml.InnerXml.ToString(CultureInfo.InvariantCulture);
            }
        }
        
        private void OnAudiogramChanged(object sender, Noah4NotificationType? args)
        {
            NeedsFetch = true;

            try {
                Fetch();
            } catch (OfficeSystemException) {
                /* ignore it */
            }

            // No event is raised unless the fetch found different XML or failed.
            if (!_updateOccurred) {
                return;
            }
            
            _updateOccurred = false;

            // Transmit, change and new speech notifications count as incremental changes; no
            // notification or a delete counts as a new audiogram; anything else is unknown.
            if (args == Noah4NotificationType.TRANSMITAUDIOGRAM ||
                args == Noah4NotificationType.AUDIOGRAM_CHANGE ||
                args == Noah4NotificationType.NEW_SPEECH_AUDIOGRAM
                ) {
                OnAudiogramChanged(new AudiogramChangedEventArgs(ActionChangedType.Incremental));
            } else if (args == Noah4NotificationType.NONE || 
                args == Noah4NotificationType.AUDIOGRAM_DELETE
                ) {
                OnAudiogramChanged(new AudiogramChangedEventArgs(ActionChangedType.New));
            } else {
                OnAudiogramChanged(new AudiogramChangedEventArgs(ActionChangedType.Unknown));
            }
        }
    }
}
