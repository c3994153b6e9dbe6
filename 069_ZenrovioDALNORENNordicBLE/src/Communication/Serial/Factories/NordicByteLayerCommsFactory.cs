/*
 * Puts the byte-level Nordic protocol layer on top of an existing programmer interface. Each call
 * wraps the given port in a new NordicByteLayerComms, with no caching or null check.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories
{
    public class NordicByteLayerCommsFactory
        : INordicByteLayerCommsFactory
    {
        #region INordicByteLayerCommsFactory Members
        public INordicByteLayerComms GetNordicVCP(IInterfaceToProgrammer basePort)
        {
            return new NordicByteLayerComms(basePort);
        }

        #endregion        
    }
}
