using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// An interface to create Packets.
  /// </summary>
  public interface IPacketFactory
  {
    /// <summary>
    /// Creates a new byte array containing the serialized contents of a collection of commands as Packets.
    /// </summary>
    /// <param name="commands">
    /// The commands from which Packets will be created.
    /// </param>
    /// <returns>A Collection of Packets.</returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown if commands is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Thrown if commands does not contain any entries.
    /// </exception>
    IReadOnlyCollection<Packet> CreatePackets(IEnumerable<IPiccoloCommand> commands);
  }
}
