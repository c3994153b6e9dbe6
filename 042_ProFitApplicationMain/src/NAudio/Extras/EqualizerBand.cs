/*
 * Plain holder for one equalizer band's frequency, gain and bandwidth.
 */
namespace NAudio.Extras
{
    public class EqualizerBand
    {
        public float Frequency { get; set; }
        public float Gain { get; set; }
        public float Bandwidth { get; set; }
    }
}
