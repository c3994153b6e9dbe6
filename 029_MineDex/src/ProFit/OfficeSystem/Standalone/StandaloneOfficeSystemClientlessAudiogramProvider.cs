/*
 * Keeps the standalone clientless audiogram in step with incoming NOAH-compliant data. Each update
 * stores the raw bytes, rebuilds the shared singleton from them, then raises
 * ClientlessAudiogramChanged. ClientlessAudiogram always returns that same singleton, so
 * subscribers see new contents through the object they already hold.
 */
using System;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem.Standalone
{
    internal class StandaloneOfficeSystemClientlessAudiogramProvider : IOfficeSystemClientlessAudiogramProvider
    {
        public event EventHandler ClientlessAudiogramChanged;
        
        public byte[] LastUpdatedClientlessAudiogramRawNOAHData
        {
            get;
            private set;
        }

        public void UpdateClientlessAudiogramViaNOAHCompliantData(OfficeSystemAudiogramFormat format, byte[] data)
        {
            // The caller's array reference is kept as is, not copied. It is set before the rebuild
            // and event so handlers read bytes matching the audiogram.
            LastUpdatedClientlessAudiogramRawNOAHData = data;

            StandaloneOfficeSystemClientlessAudiogram.Instance.ResetAudiogramFromPublicData(format, data);
           
            OnClientlessAudiogramChanged();
        }

        public IOfficeSystemAudiogram ClientlessAudiogram
        {
            get
            {
                return StandaloneOfficeSystemClientlessAudiogram.Instance;
            }
        }

        private void OnClientlessAudiogramChanged()
        {
            if (ClientlessAudiogramChanged != null)
            {
                ClientlessAudiogramChanged(this, EventArgs.Empty);
            }
        }
    }
}
