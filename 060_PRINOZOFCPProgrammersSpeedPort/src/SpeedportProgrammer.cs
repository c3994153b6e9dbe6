/*
 * Describes a Speedport programmer by its USB device path. YAXLib serializes it with only the
 * device path and type name fields written. The serial number is cut from the path. OpenAsync
 * passes the path, a logger bound to this programmer and the data path to
 * SpeedportProgrammerConnection.CreateAsync. ChannelNumber maps a side to the channel byte that
 * device connections use for every read and write.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.Programmers.SpeedPort
{
    [YAXSerializeAs("Programmer")]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class SpeedportProgrammer : Programmer, IEquatable<SpeedportProgrammer>
    {
        internal static readonly ProgrammerType ProgrammerTypeName = ProgrammerType.Speedport;

        [YAXSerializableField]
        [YAXSerializeAs("DevicePath")]
        private readonly string _devicePath;

        [YAXSerializableField]
        [YAXSerializeAs("ProgrammerType")]
        private readonly string _programmerTypeName = ProgrammerTypeName.Name;

        public SpeedportProgrammer(string devicePath)
        {
            _devicePath = devicePath;
        }

        public SpeedportProgrammer()
        {
        }

        public static byte ChannelNumber(Side speedportSide)
        {
            // The side is validated before mapping. Right becomes channel 0, and any other
            // accepted side becomes channel 1.
            speedportSide.ValidateArgument(nameof(speedportSide));
            return speedportSide == Side.Right ? (byte) 0 : (byte) 1;
        }

        public override ProgrammerType ProgrammerType => new ProgrammerType(_programmerTypeName);

        public override ProgrammerCommunicationMethods CommunicationType => ProgrammerCommunicationMethods.Usb;

        public override string Serial => GetSerialNumber(_devicePath);

        public static string GetSerialNumber(string devicePath)
        {
            // Takes the third '#'-separated segment. For "a#b#c#d" that is "c". A path with fewer
            // than two '#' characters throws IndexOutOfRangeException.
            return devicePath.Split('#')[2];
        }

        public override IProgrammerConnection Open(ICommonDataPath commonDataPath, Logger logger)
        {
            return OpenAsync(commonDataPath, logger).AwaitSynchronously();
        }

        public override async Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both arguments are checked before the connection is created.
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            logger.ThrowIfNull(nameof(logger));
            return await SpeedportProgrammerConnection.CreateAsync(_devicePath, logger.BindCategory(this),
                commonDataPath).ConfigureAwait(false);
        }

        public override string ToString()
        {
            return "SpeedPort Programmer";
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SpeedportProgrammer);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply-and-add wrap on overflow. A null path contributes 0,
                // so the hash still matches Equals.
                return base.GetHashCode() * 29 + (_devicePath?.GetHashCode() ?? 0);
            }
        }

        public bool Equals(SpeedportProgrammer other)
        {
            // Two programmers are equal only if the base comparison holds and their device paths
            // match by ordinal string comparison.
            return base.Equals(other) && _devicePath == other._devicePath;
        }
    }
}
