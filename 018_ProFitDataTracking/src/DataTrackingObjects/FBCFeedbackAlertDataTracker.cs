/*
 * Follows whether the feedback alert appeared and was later cleared, and writes the resulting
 * state into a data tracking dictionary.
 */
using System.Collections.Generic;

namespace ProFit.DataTracking.DataTrackingObjects
{
    public class FBCFeedbackAlertDataTracker
    {
        private bool Displayed { get; set; }
        private bool Resolved { get; set; }

        public FBCFeedbackAlertDataTracker()
        {
        }

        /// <summary>
        /// The alert counts as shown when feedback arrives and as resolved when feedback goes away
        /// while shown. Feedback that returns after resolution marks it shown and unresolved again.
        /// </summary>
        public void Track(bool haveFeedback)
        {
            if (haveFeedback && !Displayed)
            {
                Displayed = true;
                Resolved = false;
            }
            if (!haveFeedback && Displayed && !Resolved)
            {
                Displayed = false;
                Resolved = true;
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the key is already present, so call this once per dictionary.
        /// </summary>
        public void AddToDataTrackingDictionary( Dictionary<string, string> dataTrackingDictionary)
        {
            if( !Displayed && !Resolved)
            {
                dataTrackingDictionary.Add("FBC - Nav Bar Alert State", "Feedback Alert Never Displayed");
            }
            else if( !Resolved)
            {
                dataTrackingDictionary.Add("FBC - Nav Bar Alert State", "Feedback Alert Displayed But Not Resolved");
            }
            else
            {
                dataTrackingDictionary.Add("FBC - Nav Bar Alert State", "Feedback Alert Displayed And Resolved");
            }
        }
    }
}
