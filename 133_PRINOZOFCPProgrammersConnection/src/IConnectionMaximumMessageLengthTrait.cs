/*
 * Exposes the largest message length a connection accepts, as an unsigned byte count.
 */
namespace PRINOZO.FCP.Programmers.Connection;

public interface IConnectionMaximumMessageLengthTrait
{
    uint MaximumMessageLengthBytes { get; }
}
