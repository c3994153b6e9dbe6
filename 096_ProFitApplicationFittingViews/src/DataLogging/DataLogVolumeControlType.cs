/*
 * Kind of volume control in logged data: none, analog or digital.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
	public enum DataLogVolumeControlType
	{
		None,
		Analog,
		Digital
	}
}
