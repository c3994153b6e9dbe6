/*
 * Holds two flags for the auto gain button, both false when created.
 */
namespace ProFit.DataTracking.DataTrackingObjects
{
    public class FBCScreenData
    {
        public FBCScreenData()
        {
            AutoGainButtonEnabled = false;
            AutoGainButtonClicked = false;
        }

        public bool AutoGainButtonEnabled { get; set; }

        public bool AutoGainButtonClicked { get; set; }
    }
}
