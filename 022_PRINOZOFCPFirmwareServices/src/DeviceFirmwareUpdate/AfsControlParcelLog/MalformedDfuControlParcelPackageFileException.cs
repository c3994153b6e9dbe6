/*
 * Exception raised when a DFU control parcel package file cannot be parsed. It carries the valid
 * parcel count reported by the device, an ordering or content flag and, optionally, the bytes read
 * up to the failure, all appended after the message by ToString.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog
{
    public class MalformedDfuControlParcelPackageFileException : ArgumentException
    {
        public int ValidControlParcelCountReportedByDevice { get; }
        
        public bool AreParcelsOutOfOrder { get; }
        
        public IReadOnlyCollection<byte> FileBytesProcessed { get; }

        /// <summary>
        /// Only the message is required; the defaults give a count of 0, no ordering error and no
        /// bytes.
        /// </summary>
        public MalformedDfuControlParcelPackageFileException(
            string message,
            int validControlParcelCountReportedByAid = 0,
            bool wereParcelsOutOfOrder = false,
            IReadOnlyCollection<byte>? packageFileBytesUpThroughError = null) 
            : base(message)
        {
            ValidControlParcelCountReportedByDevice = validControlParcelCountReportedByAid;
            AreParcelsOutOfOrder = wereParcelsOutOfOrder;
            // Stays null when no bytes are passed, which ToString checks before printing them.
            FileBytesProcessed = packageFileBytesUpThroughError;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(Message);
            sb.AppendLine($"DFU Package File parsing error: " +
                          $"Count of valid parcels reported by device: {ValidControlParcelCountReportedByDevice}, " +
                          $"Error related to logical ordering or contents of control parcels: {AreParcelsOutOfOrder}");
            if (FileBytesProcessed != null)
            {
                sb.AppendLine($"Raw file bytes parsed up until the error: {FileBytesProcessed.ToHexString(" ")}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Restores only the base exception state; the three added properties keep their defaults
        /// of 0, false and null.
        /// </summary>
        protected MalformedDfuControlParcelPackageFileException(SerializationInfo info, 
            StreamingContext context) : base(info, context) { }
    }
}
