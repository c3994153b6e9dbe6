/*
 * Pairs an SDP string with its type text; both are plain strings.
 */
namespace Telriria.Programmer.Core.Signaling.Model;

internal class SendLocalOfferAnswer
{
    public string type { get; set; }
    public string sdp { get; set; }
}
