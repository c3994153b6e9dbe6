/*
 * Keeps the last raw NOAH audiogram bytes and the shared audiogram singleton in step. Each update
 * stores the bytes, resets the singleton from them, and then raises ClientlessAudiogramChanged.
 */
using System;
using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem.Noah4
{
    class NullOfficeSystemClientlessAudiogramProvider : IOfficeSystemClientlessAudiogramProvider
    {
        public byte[] LastUpdatedClientlessAudiogramRawNOAHData
        {
            get;
            private set;
        }

        public void UpdateClientlessAudiogramViaNOAHCompliantData(OfficeSystemAudiogramFormat format, byte[] data)
        {
            // Storing and resetting happen before the event is raised, so handlers see the new
            // bytes and the updated audiogram.
            LastUpdatedClientlessAudiogramRawNOAHData = data;
            NullOfficeSystemClientlessAudiogram.Instance.ResetAudiogramFromPublicData(format, data);
            OnClientlessAudiogramChanged();
        }

        public IOfficeSystemAudiogram ClientlessAudiogram => NullOfficeSystemClientlessAudiogram.Instance;

        private void OnClientlessAudiogramChanged()
        {
            // With no subscribers the event is null, so it is skipped.
            if (ClientlessAudiogramChanged != null)
            {
                ClientlessAudiogramChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ClientlessAudiogramChanged;
    }
}
