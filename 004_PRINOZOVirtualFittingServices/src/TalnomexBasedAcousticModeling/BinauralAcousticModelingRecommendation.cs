/*
 * Pairs the recommendation for this side with the one for the other side. The constructor stores
 * both without checks.
 */
namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling 
{ 
	public class BinauralAcousticModelingRecommendation 
	{
		public AcousticModelingRecommendation ThisSideRecommendation { get; }

		public AcousticModelingRecommendation OtherSideRecommendation { get; }

		public BinauralAcousticModelingRecommendation(AcousticModelingRecommendation thisSideRecommendation, AcousticModelingRecommendation otherSideRecommendation)
		{
			ThisSideRecommendation = thisSideRecommendation;
			OtherSideRecommendation = otherSideRecommendation;
		}

	}
}
