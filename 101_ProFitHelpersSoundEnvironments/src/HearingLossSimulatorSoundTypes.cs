/*
 * String constants naming the hearing loss simulator sound types; each value equals its constant's
 * name, so callers can pass them as plain string keys.
 */
namespace ProFit.Helpers.SoundEnvironments
{
    public class HearingLossSimulatorSoundTypes
    {
        public const string AdultMale = "AdultMale";
        public const string AdultFemale = "AdultFemale";
        public const string CellPhone = "CellPhone";
        public const string Child = "Child";
        public const string Lawnmower = "Lawnmower";
        public const string TaxiCab = "TaxiCab";
        public const string Tree = "Tree";
        public const string Water = "Water";
    }
}
