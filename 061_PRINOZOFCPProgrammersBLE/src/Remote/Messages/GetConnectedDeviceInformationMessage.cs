/*
 * Message holding connection information for a left and a right device.
 */
using System.ComponentModel;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Newtonsoft.Json;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    [JsonObject(MemberSerialization.OptIn)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.Remote, BleRequestOrResponse.GetConnectedDeviceInformation)]
    public class GetConnectedDeviceInformationMessage : BleMessageBase, IGetConnectedDeviceInformationMessage
    {
        /// <summary>
        /// NullValueHandling.Include writes the key even when the value is null, so the JSON always
        /// has both Left and Right, with null for a device that has no information.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        [DefaultValue(null)]
        public ConnectedSingleDeviceInformation Left { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        [DefaultValue(null)]
        public ConnectedSingleDeviceInformation Right { get; set; }
    }
}
