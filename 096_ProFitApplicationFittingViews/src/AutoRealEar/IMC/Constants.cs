/*
 * Holds -32767 as the undefined value for both Int16 and Int32.
 */
namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
	internal static class Constants
	{
		internal const short UndefInt16 = -32767;
		internal const int UndefInt32 = -32767;
	}
}
