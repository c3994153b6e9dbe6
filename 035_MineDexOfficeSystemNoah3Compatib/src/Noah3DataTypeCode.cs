/*
 * Short-valued codes carried on each action; NoahSerializer takes the HIFittingLeft and
 * HIFittingRight blobs from public data instead of private data.
 */
namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// This enum determines, which ETable entry in the Noah database
	/// is to be used for deserializating the xml.
	/// </summary>
	public enum Noah3DataTypeCode : short
	{
		Audiogram = 1,
		HISelectionLeft = 129,
		HISelectionRight = 130,
		HIFittingLeft = 131,
		HIFittingRight = 132,
		Noah3Reserved = 512,
		Unknown = 513
	}
}
