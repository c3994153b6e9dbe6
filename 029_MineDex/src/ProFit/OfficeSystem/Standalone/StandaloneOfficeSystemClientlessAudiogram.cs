/*
 * Keeps one lazily created clientless audiogram object for the whole process and refills that same
 * object in place from format-tagged public data, by handing the bytes and the object to
 * SALibrary.
 */
using PRINOZO.Common.ComponentFramework.Data;

using ProFit.OfficeSystem.Interface;
using MineDex.OfficeSystem.Standalone;

namespace ProFit.OfficeSystem.Standalone
{
    internal class StandaloneOfficeSystemClientlessAudiogram : OfficeSystemAudiogram
    {
        #region AudiogramSingleton
            private static StandaloneOfficeSystemClientlessAudiogram _instance;
            private StandaloneOfficeSystemClientlessAudiogram()
            {
            }

            public static StandaloneOfficeSystemClientlessAudiogram Instance
            {
            get
            {
                if (_instance == null)
                {
                    _instance = new StandaloneOfficeSystemClientlessAudiogram();
                }
                return _instance;
            }
            }
        #endregion AudiogramSingleton

        public void ResetAudiogramFromPublicData(OfficeSystemAudiogramFormat format, byte[] data)
        {
            // This passes _instance rather than this. The constructor is private and only Instance
            // assigns _instance, so any object a caller reached through Instance is the one
            // refilled here.
            SALibrary.Instance.ResetOfficeSystemAudiogramFromNOAHPublicData(format, data, _instance);
        }
    }
}
