using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// A typed, semantic status buffer for some peripheral device.
  /// </summary>
  public interface IStatusBuffer
  {
    /// <summary>
    /// Indexer to access and change the state of the bytes in the buffer.
    /// </summary>
    /// <param name="index">Index in terms of bytes</param>
    /// <returns>The byte value at the given index</returns>
    byte this[int index] { get; set; }

    /// <summary>
    /// Assigns the buffer state to the provided new state.  Can be in a partial
    /// or otherwise non-mutually-exclusive state, and bits outside of the scope
    /// of the modeled bytes will be preserved.
    /// </summary>
    /// <param name="newState">The new state of the buffer</param>
    void SetBufferState(IEnumerable<byte> newState);

    /// <summary>
    /// Gets the length of the full area this object can handle.
    /// </summary>
    int Length { get; }

    /// <summary>
    /// Read-only buffer passed in to maintain immutability to the user.
    /// </summary>
    IReadOnlyList<byte> BufferState { get; }
  }
}
