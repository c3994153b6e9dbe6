/*
 * Lazily created single audiogram whose contents are overwritten from NOAH public data through
 * Noah4Library.
 */
using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem.Noah4
{
    class NullOfficeSystemClientlessAudiogram : OfficeSystemAudiogram
    {
        private static NullOfficeSystemClientlessAudiogram _instance;

        private NullOfficeSystemClientlessAudiogram()
        {
        }

        public static NullOfficeSystemClientlessAudiogram Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NullOfficeSystemClientlessAudiogram();
                }
                return _instance;
            }
        }

        public void ResetAudiogramFromPublicData(OfficeSystemAudiogramFormat format, byte[] data)
        {
            // Passing _instance is the same as passing this, because the private constructor is
            // only reached through Instance.
            Noah4Library.Instance.ResetOfficeSystemAudiogramFromNOAHPublicData(format, data, _instance);
        }
    }
}
