/*
 * Identifies a device by an ID string and a display name.
 */
namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
	public interface IDeviceName
	{
        string ID { get; }
        string Name { get; }
	}
}
