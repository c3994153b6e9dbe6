/*
 * Carries a single SDP string under the property name sdp.
 */
namespace Telriria.Programmer.Core.Signaling.Model;

internal sealed class Answer
{
    public string sdp { get; set; }
}
