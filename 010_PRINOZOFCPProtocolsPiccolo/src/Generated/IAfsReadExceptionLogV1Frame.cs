/*
 * Declares the members that every exception log record shares: whether the boot count is valid,
 * the boot count itself, the exception count since power-up, and the record's raw bytes.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "ReadExceptionLogFrame", Description = "Exception log frame.")]
    public interface IAfsReadExceptionLogV1Frame
    {
        [GenerateDataProvider(Name = "BootCountValid", Description = "If true then the boot count is valid.  If false then the boot count is not valid and the actual number is unknown at that time.")]
        bool BootCountValid { get; }
        [GenerateDataProvider(Name = "BootCount", Description = "Contains the number of resets and power on events since last exception log erase.  The number only increments up to 255 where subsequent events will keep the count at 255.")]
        byte BootCount { get; }
        /// <summary>
        /// Being a byte, the exception count is limited to 0 to 255.
        /// </summary>
        [GenerateDataProvider(Name = "ExceptionCount", Description = "Contains the number of exceptions since the device was powered up.")]
        byte ExceptionCount { get; }
        /// <summary>
        /// Returns the record's bytes as a read-only list, so callers cannot change the frame
        /// through this interface.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
