/*
 * Carries a search outcome as a data contract, with a result count, a local count and a list of
 * clients, each serialized as a data member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data
{
    [DataContract]
    public class SearchResult : ISearchResult
    {
        [DataMember]
        public int ResultCount { get; set; }
        [DataMember]
        public int LocalCount { get; set; }
        [DataMember]
        public List<IClient> Clients { get; set; }
        public SearchResult()
        {
            // Starts at -1 rather than 0 until a caller sets it, while Clients stays null until
            // assigned.
            ResultCount = -1;
        }
    }
}
