using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Provides support for processing vendor data that consists of data versioned key-value pairs.
    /// </summary>
    public interface IVendorDataDecoder
    {
        /// <summary>
        /// Gets the vendor data as a dictionary of key value pairs if the data can be decoded.
        /// </summary>
        /// <param name="vendorData">The vendor data. Must be broken into discreet packets if passed  (vendor data is limited to 13 bytes)</param>
        IDictionary<string, object> DecodeVendorData(IEnumerable<byte> vendorData);
    }
}
