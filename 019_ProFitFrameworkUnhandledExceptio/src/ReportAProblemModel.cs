/*
 * Holds what the dialog remembers between sessions: the contact details and the list of past
 * submissions. It serializes as version 1 of VersionedJsonSerializable. Add keeps the newest
 * submission first and skips a submission that is already present. That check relies on reference
 * equality, because the submission class does not override Equals.
 */
using Newtonsoft.Json;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Json;
using System;
using System.Collections.Generic;

namespace ProFit.Framework.UnhandledExceptions
{
    public class ReportAProblemModel : VersionedJsonSerializable<ReportAProblemModel>
    {
        /// <summary>
        /// Exposed only as a read-only view, so callers add entries through Add.
        /// </summary>
        private List<ReportAProblemSubmissionModel> _submissions = new List<ReportAProblemSubmissionModel>();

        public override int Version => 1;

        public string ContactName { get; set; }

        public string ContactEmailOrPhoneNumber { get; set; }

        public string AccountNumber { get; set; }

        public IReadOnlyList<ReportAProblemSubmissionModel> Submissions => _submissions;

        /// <summary>
        /// Inserts at index 0 so the list reads newest first; adding the same instance again does
        /// nothing.
        /// </summary>
        public void Add(ReportAProblemSubmissionModel submission)
        {
            if (!_submissions.Contains(submission))
            {
                _submissions.Insert(0, submission);
            }
        }
    }

    public class ReportAProblemSubmissionModel
    {
        /// <summary>
        /// Private parameterless constructor marked for Newtonsoft, so that deserialization does
        /// not stamp the current time.
        /// </summary>
        [JsonConstructor]
        private ReportAProblemSubmissionModel()
        {
            // Used by Json deserialization.
        }

        public ReportAProblemSubmissionModel(string retrievalCode)
        {
            // Stamps creation time in UTC; the view model converts it to local time for display.
            SubmissionTimestampUtc = DateTime.UtcNow;
            RetrievalCode = retrievalCode;
        }

        /// <summary>
        /// Newtonsoft throws during deserialization if this property is missing from the JSON.
        /// </summary>
        [JsonRequired]
        public DateTime SubmissionTimestampUtc { get; private set; }

        public string RetrievalCode { get; set; }

        public string Description { get; set; }
    }
}
