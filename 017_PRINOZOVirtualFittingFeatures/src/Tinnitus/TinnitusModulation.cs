/*
 * Defines the fixed set of tinnitus stimulus modulation choices as string-backed enumeration
 * values: Off, Slow, Medium and Fast. Callers compare against these shared static instances. The
 * string constructor creates a value from its name, and a parameterless constructor is also
 * available.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
     /// <summary>
     /// Indicates the modulation frequency (in Hz) of <see cref="ITinnitusFeaturePreset.Parameters"/> 
     /// </summary>
    public class TinnitusModulation : StringEnumerationBase<TinnitusModulation>
    {

        public static TinnitusModulation Off { get; } = new TinnitusModulation("Off");
        public static TinnitusModulation Slow { get; } = new TinnitusModulation("Slow");
        public static TinnitusModulation Medium { get; } = new TinnitusModulation("Medium");
        public static TinnitusModulation Fast { get; } = new TinnitusModulation("Fast");


        public TinnitusModulation()
        {
        }

        public TinnitusModulation(string rateOfStimulusModulation): base(rateOfStimulusModulation)
        {
           
        }

    }
}
