/*
 * Classifies a side context as binaural when it is either the binaural first side or the binaural
 * second side.
 */
namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
    public static class PresetMovementSideContextExtensions
    {
        public static bool IsBinaural(this PresetMovementSideContext sideContext)
        {
            return sideContext == PresetMovementSideContext.BinauralFirstSide ||
                sideContext == PresetMovementSideContext.BinauralSecondSide;
        }
    }
}
