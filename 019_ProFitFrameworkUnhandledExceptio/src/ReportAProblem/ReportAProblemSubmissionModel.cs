/*
 * Records one upload: its UTC timestamp, retrieval code and description. The public constructor
 * stamps the current UTC time. The private constructor lets Newtonsoft.Json deserialize, and
 * deserialization fails if the timestamp is missing.
 */
using Newtonsoft.Json;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public class ReportAProblemSubmissionModel
{
    [JsonConstructor]
    private ReportAProblemSubmissionModel()
    {
        
    }
    public ReportAProblemSubmissionModel(string retrievalCode, string description)
    {
        SubmissionTimestampUtc = DateTime.UtcNow;
        RetrievalCode = retrievalCode;
        Description = description;
    }

    [JsonRequired]
    public DateTime SubmissionTimestampUtc { get; private set; }

    public string? RetrievalCode { get; set; }

    public string? Description { get; set; }
}
