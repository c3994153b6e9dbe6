using System;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    /// <summary>
    /// Represents the context of a collection of memories, including the configuration version, the memories, and
    /// information that could be needed during value conversion.
    /// </summary>
    public class ParameterTransformationContext
    {
        public FirmwareConfigurationVersion Version { get; }

        /// <summary>
        /// A dictionary of key value pairs of parameter name,memory
        /// </summary>
        public IDictionary<string, IEnumerable<KeyValuePair<string, object?>>?> Memories { get; set; }

        /// <summary>
        /// A dictionary of key value pair with a value dictionary Key=parameter name ,value= (key,value) representing index and parameter value
        /// </summary>
        public IDictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object?>>>?>? PartialParameters { get; set; }

        public IDictionary<string, MdaParameterEntity> MdaParameterMap { get; }

        /// <summary>
        /// Version and memories must not be null; partial parameters may be null, and a missing map
        /// becomes an empty dictionary so lookups never have to check for null.
        /// </summary>
        public ParameterTransformationContext(
            FirmwareConfigurationVersion version,
            IDictionary<string, IEnumerable<KeyValuePair<string, object?>>?> memories,
            IDictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object?>>>?>? partialParameters,
            IDictionary<string, MdaParameterEntity>? mdaParameterMap = null)
        {
            Version = version.ThrowIfNull(nameof(version));
            Memories = memories.ThrowIfNull(nameof(memories));
            PartialParameters = partialParameters;
            MdaParameterMap = mdaParameterMap ?? new Dictionary<string, MdaParameterEntity>();
        }
    }
}
