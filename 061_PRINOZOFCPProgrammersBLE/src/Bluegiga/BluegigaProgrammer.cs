/*
 * Describes a Bluegiga BLE programmer that is serialized to XML with all its fields and named by
 * its transceiver's serial number or, if that is missing, its port. Opening a connection creates a
 * transceiver through a factory, then opens it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort;
using PRINOZO.FCP.Programmers.Connection;
using System.Threading;
using System.Threading.Tasks;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga
{
    [YAXSerializeAs(XmlTag)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
    public class BluegigaProgrammer : BleProgrammer, System.IEquatable<BluegigaProgrammer>
    {
        public const string XmlTag = "Programmer"; 

        public BluegigaProgrammer(BleTransceiverInfo transceiverInfo) : base(transceiverInfo, ProgrammerType.Bluegiga)
        {
        }

        /// <summary>
        /// Returns the serial number when it is non-empty; otherwise returns the port, even if the
        /// port is empty too.
        /// </summary>
        public override string Serial
        {
            get
            {
                if (!string.IsNullOrEmpty(TransceiverInfo.SerialNumber))
                {
                    return TransceiverInfo.SerialNumber;
                }

                // For bluegiga we use the port to verify that the information is in there
                return TransceiverInfo.Port;
            }
        }

        /// <summary>
        /// Equality relies entirely on the base class comparison, so no Bluegiga-specific state is
        /// compared.
        /// </summary>
        public bool Equals(BluegigaProgrammer other)
        {
            return base.Equals(other);
        }

        public override async Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default)
        {
            var transceiverFactory = new BluegigaTransceiverFactory(logger.BindCategory(nameof(BluegigaTransceiverFactory)));

            var connection = await transceiverFactory.CreateAsync(TransceiverInfo).ConfigureAwait(false);
            
            // If opening throws, the created connection is disposed and the exception is rethrown,
            // so the caller never gets a half-opened connection.
            try
            {
                await connection.OpenAsync().ConfigureAwait(false);
            }
            catch
            {
                connection?.Dispose();
                throw;
            }

            return connection;
        }
    }
}
