/*
 * An immutable value saying whether an acoustic model update is recommended, with the modeling
 * index and data version index that go with it.
 */
namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling 
{
	public class AcousticModelingRecommendation 
	{
		public bool ModelUpdateIsRecommended { get; }

		public int AcousticModelingIndex { get; }

		public int ModelingDataVersionIndex { get; }

		public AcousticModelingRecommendation(bool modelUpdateIsRecommended, int acousticModelingIndex, int modelingDataVersionIndex) 
		{
			ModelUpdateIsRecommended = modelUpdateIsRecommended;
			AcousticModelingIndex = acousticModelingIndex;
			ModelingDataVersionIndex = modelingDataVersionIndex;
		}

		/// <summary>
		/// Each read builds a new instance with no update recommended and both indices set to 0.
		/// </summary>
		public static AcousticModelingRecommendation NoModelingRecommendation => new AcousticModelingRecommendation(false, 0, 0);
	}
}
