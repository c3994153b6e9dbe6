/*
 * Decides whether a command may be sent to a dongle running a given firmware version. It looks the
 * command up in a table of inclusive version bounds. Any command absent from the table counts as
 * supported on every version.
 */
using System;
using System.Collections.Generic;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    public static class NordicCommandExtensions
    {
        static readonly Dictionary<NordicCommand, (Version, Version)> MinimumSupportedVersionOfNewCommands = new Dictionary<NordicCommand, (Version, Version)>()
        {
            {NordicCommand.AddWhiteListEntry, (new Version(2,0,0,0), null)},
        };
        public static bool IsCommandSupportedOnFirmwareVersion(this NordicCommand command, Version firmwareVersion)
        {
            if(MinimumSupportedVersionOfNewCommands.TryGetValue(command, out var versionRange))
            {
                if(versionRange.Item1 != null)
                {
                    if(versionRange.Item1 > firmwareVersion)
                    {
                        return false;
                    }
                }
                if(versionRange.Item2 != null)
                {
                    if (versionRange.Item2 < firmwareVersion)
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }
    }
}
