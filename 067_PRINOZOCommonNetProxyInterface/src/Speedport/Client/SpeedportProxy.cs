using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Speedport.Client
{
    /// <summary>
    /// Speedport Client
    /// </summary>
    public class SpeedportProxy : ISpeedportProxy
    {
        #region public Member variables

        /// <summary>
        /// Gets the SpeedPort programmer.
        /// </summary>
        /// <value>
        /// The SpeedPort programmer.
        /// </value>
        public ISpeedPortProgrammer Programmer { get; }

        /// <summary>
        /// Gets the speedport I2C protocol.
        /// </summary>
        /// <value>
        /// The speedport I2C protocol.
        /// </value>
        public II2CProtocol I2CProtocol { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedportProxy"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="instanceId">The instance identifier.</param>
        public SpeedportProxy(Stream stream, uint instanceId)
        {
            // Both proxies share one stream and instance id. Each call sends, then reads its
            // reply, so concurrent use of the two from different threads could interleave frames
            // on the stream.
            Programmer = new SpeedportProgrammerProxy(stream, instanceId);
            // The I2C proxy uses the same stream, so the ordering rules apply across both objects.
            I2CProtocol = new SpeedportI2cProtocolProxy(stream, instanceId);
        }
        #endregion
    }
}
