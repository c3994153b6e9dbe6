/*
 * Audiogram that resets itself and asks the SALibrary singleton for its latest audiogram, both on
 * construction and on each Fetch.
 */
using ProFit.OfficeSystem;

namespace MineDex.OfficeSystem.Standalone
{
    public class SAAudiogram : OfficeSystemAudiogram
    {
        public SAAudiogram()
        {
            Fetch();
        }

        public override void Fetch()
        {
            Initialize();
            SALibrary.Instance.GetLatestAudiogram(this);
        }
    }
}
