using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for a class that can decode a response into an object.
    /// </summary>
    /// <typeparam name="T">The type of response object to decode to.</typeparam>
    public interface ICanDecodeResponse<T>
    {
        /// <summary>
        /// Decodes the response from the specified bytes.
        /// </summary>
        /// <param name="responseFromAid">An array segment of the full range of the data coming back from the Aid.</param>
        /// <param name="remainingBytes">Any remaining bytes from the last command in the response.</param>
        /// <returns>A response object.</returns>
        T DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes);
    }
}
