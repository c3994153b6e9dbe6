using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Common Piccolo AFS extension methods
    /// </summary>
    public static class AfsExtensionMethods
    {
        /// <summary>
        /// Provides all the exception records as a string.
        /// </summary>
        /// <param name="response">The exception response.</param>
        /// <returns>The records as a human-readable string.</returns>
        public static string AllExceptionRecordsToString(this IAfsReadExceptionLogV1BaseResponse response)
        {
            var sb = new StringBuilder();
            // Passes false to ToString to get the response summary, and each record is then
            // appended after it.
            sb.AppendLine(response.ToString(false));

            response.EnumerateExceptionRecords((details, bytes) =>
            {
                sb.Append(details);
                // Each record's details are followed by its raw bytes in space-separated hex on
                // their own line.
                sb.AppendLine("Bytes: " + bytes.ToHexString(" "));
            });

            return sb.ToString();
        }

        /// <summary>Calls the <paramref name="recordHandler"/> for each exception record with the human-readable representation and the read bytes.</summary>
        /// <param name="response">The exception response.</param>
        /// <param name="recordHandler">The action that will be called with each record containing its human-readable details and the bytes.</param>
        public static void EnumerateExceptionRecords(this IAfsReadExceptionLogV1BaseResponse response, Action<string, IReadOnlyList<byte>> recordHandler)
        {
            // Records go to the handler in Frames order, one call each; an empty Frames means no
            // calls at all.
            foreach (var record in response.Frames)
            {
                recordHandler(record.ToString(), record.GetBytes());
            }
        }

        /// <summary>
        /// Returns the <paramref name="faultLogResponse"/> if the command is a V1 command.
        /// </summary>
        /// <param name="bleFaultLogBaseResponse">The response.</param>
        /// <param name="faultLogResponse">The response that will be updated if the method returns true.</param>
        public static bool TryGetFaultDetails(this IAfsReadBleFaultLogV1BaseResponse bleFaultLogBaseResponse,
                                              out IAfsReadBleFaultLogV1FaultLogV1Response faultLogResponse)
        {
            // The result depends only on whether the conversion returned null, and the out value
            // is set on both paths.
            faultLogResponse = bleFaultLogBaseResponse.ToFaultLogV1Response();
            return faultLogResponse != null;
        }
    }
}
