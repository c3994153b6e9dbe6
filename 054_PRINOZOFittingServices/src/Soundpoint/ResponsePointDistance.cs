/*
 * Immutable pairing of an IResponsePoint with a distance value, both set once in the constructor;
 * nothing here computes or validates the distance.
 */
namespace PRINOZO.Fitting.Services.Soundpoint
{
    public class ResponsePointDistance
    {
        #region Constructors

        public ResponsePointDistance(double distanceToReponsePoint, IResponsePoint responsePoint)
        {
            DistanceToReponsePoint = distanceToReponsePoint;
            ResponsePoint = responsePoint;
        }

        #endregion

        #region Properties

        public double DistanceToReponsePoint { get; }

        public IResponsePoint ResponsePoint { get; }

        #endregion
    }
}
