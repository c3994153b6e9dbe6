using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Contain the search result for all the clients in an collection plus the
    /// count of all matching patients. 
    /// </summary>
    public interface ISearchResult
    {
        /// <summary>
        /// The number of clients matching the ResultCount.
        ///
        /// This is the number of clients in the Clients result.
        /// The count can be larger than the number of clients
        /// in the Clients if the search performed had a 
        /// limit of N search results and the count is higher tan N.
        /// </summary>
        [DataMember]
        int ResultCount { get; set; }

        /// <summary>
        /// The number of local matches in the search results in known by PLH.
        /// </summary>
        [DataMember]
        int LocalCount { get; set; }

        /// <summary>
        /// A list of clients matching the search query.
        /// They are descending ordered by last modified
        /// date.  This means that the more recently edited
        /// clients will show up first.
        /// </summary>
        [DataMember]
        List<IClient> Clients { get; set; }
    }
}
