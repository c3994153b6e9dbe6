/*
 * Sends a formatted command through the general purpose buffer and returns a byte array, taking a
 * resultSize argument.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IGeneralPurposeBufferExchange
  {
    byte[] ExchangeFromGeneralPurposeBuffer(byte[] formattedCommand, int resultSize);

    Task<byte[]> ExchangeFromGeneralPurposeBufferAsync(byte[] formattedCommand, int resultSize);
  }
}
