/*
 * Casts to IPiccoloProtocol, returning null when protocol is null or is another type.
 */
namespace PRINOZO.FCP.Protocols.Piccolo
{
    public static class ProtocolExtensions
    {
        public static IPiccoloProtocol AsPiccoloProtocol(this IProtocol protocol)
        {
            return protocol as IPiccoloProtocol;
        }
    }
}
