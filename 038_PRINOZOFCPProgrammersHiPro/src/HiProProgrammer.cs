using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using YAXLib.Attributes;

namespace PRINOZO.FCP.Programmers.HiPro
{
    /// <summary>
    /// HI-PRO-PC programmer class.
    /// </summary>
    [YAXSerializeAs("Programmer")]
    [YAXSerializableType(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.PublicPropertiesOnly)]
    public class HiProProgrammer : Programmer, IComPort, IEquatable<HiProProgrammer>, IIsHighSpeed
    {
        #region Fields & Constructors


        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        [YAXSerializableField]
        public HiProVersion Version { get; private set; }

        /// <inherited/>
        public override ProgrammerType ProgrammerType => new ProgrammerType(_programmerTypeName);

        /// <inherited/>
        public override ProgrammerCommunicationMethods CommunicationType => ProgrammerCommunicationMethods.Wired;

        /// <inherited/>
        public override string Serial => Version.SerialNumber;

        /// <summary>
        /// Name used for the internal ProgrammerType object.
        /// </summary>
        [YAXSerializableField]
        // This is a bit weird, but the _programmerTypeName is kept for serialization purposes.
        [YAXSerializeAs("ProgrammerType")]
        private readonly string _programmerTypeName = ProgrammerType.HiPro.Name; // Don't touch this. It's used for serialization purposes.

        /// <summary>
        /// Creates a new instance of a HiProProgrammer.
        /// </summary>
        /// <param name="version"></param>
        public HiProProgrammer(HiProVersion version)
        {
            // The parameterless constructor leaves Version null for the serializer, so Serial,
            // ComPort, IsHighSpeed and IsUsb throw until Version is set.
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            Version = version;
        }

        /// <summary>
        /// Creates a new instance of a HiProProgrammer.
        /// </summary>
        public HiProProgrammer()
        {
        }
        #endregion


        #region Implementation of IProgrammer & IComPort
        /// <summary>
        /// This method returns an initialized HiProProgrammerConnection object connected to the device.
        /// </summary>
        /// <returns>an initialized HiProProgrammerConnection object connected to the device</returns>
        public override IProgrammerConnection Open(ICommonDataPath commonDataPath, Logger logger)
        {
            return OpenAsync(commonDataPath, logger).AwaitSynchronously();
        }

        /// <inherited/>
        public override async Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default)
        {
            try
            {
                // Failures, including a null logger, surface as ProgrammerException with the cause
                // kept as the inner exception.
                return await HiProProgrammerConnection.CreateAsync(logger.BindCategory(this), Version).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ProgrammerException("Could not open a connection to the HI-PRO programmer.", ex);
            }
        }

        /// <summary>
        /// Gets COM port number that the programmer is plugged in.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
             Justification = "This is correct behavior since the HiPro object expects ComPort to take a numeric value.")]
        public int ComPort => ComPortUtils.ParseComPortNumber(Version.ComPort);

        /// <summary>
        /// A comparison method for the has table.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => Equals(obj as HiProProgrammer);

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>a deterministic hash code for the key</returns>
        public override int GetHashCode()
        {
            // Mixes the base hash with the COM port, so equal instances, which must share a port,
            // hash alike.
            return base.GetHashCode() * 29 + ComPort.GetHashCode();
        }

        /// <summary>
        /// Compares two HiPro objects.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>Retrns true if two HiPro objects are same otherwise false.</returns>
        public bool Equals(HiProProgrammer other) => base.Equals(other) && ComPort == other.ComPort;

        /// <summary>
        /// Determines whether the device associated with this programmer is capable of programming at a higher speed.
        /// </summary>
        public bool IsHighSpeed => Version.SupportsHighSpeed;

        /// <inherited/>
        public bool IsUsb => Version.IsUsb;

        #endregion
    }
}
