/*
 * Lists byte-sized input amp gains; the values count up from 0x00, so AmpGain36db is 6.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    public enum InputSourceAmpGain : byte
    {
        AmpGain0db = 0x00,
        AmpGain6db,
        AmpGain12db,
        AmpGain18db,
        AmpGain24db,
        AmpGain30db,
        AmpGain36db
    }
}
