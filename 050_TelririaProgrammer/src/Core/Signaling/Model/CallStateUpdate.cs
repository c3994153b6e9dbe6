/*
 * Signaling message with two peer ids and a call state. The state field is read as an enum name
 * string and exposed through State, which JSON handling skips.
 */
using System.Text.Json.Serialization;

namespace Telriria.Programmer.Core.Signaling.Model;

internal class CallStateUpdate
{
    [JsonPropertyName("patientOtohubrtcid")]
    public string PatientOtohubrtcid { get; set; }

    [JsonPropertyName("doctorOtohubrtcid")]
    public string DoctorOtohubrtcid { get; set; }

    [JsonIgnore]
    public CallState State
    {
        get
        {
            // NO_CALL and any value outside the four listed both map to noCall.
            return state switch
            {
                SerializationCallState.ACTIVE => CallState.active,
                SerializationCallState.CLOSED => CallState.closed,
                SerializationCallState.CONNECTING => CallState.connecting,
                SerializationCallState.NO_CALL => CallState.noCall,
                _ => CallState.noCall
            };
        }
    }

    /// <summary>
    /// The converter reads and writes the enum as its name text, not as a number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SerializationCallState state { get; set; }
}
