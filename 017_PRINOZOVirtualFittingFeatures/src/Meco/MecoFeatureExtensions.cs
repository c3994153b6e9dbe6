/*
 * Extension that reads the MPO boost flag from an IMecoFeature, treating a null feature or a null
 * setting as disabled.
 */
namespace PRINOZO.VirtualFitting.Features.Meco
{
    public static class MecoFeatureExtensions
    {
        public static bool GetIsMpoBoostEnabled(this IMecoFeature mecoFeature)
        {
            if (mecoFeature?.IsMpoBoostEnabled == null)
            {
                return false;
            }

            return mecoFeature.IsMpoBoostEnabled.Position;
        }
    }
}
