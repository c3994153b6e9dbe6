/*
 * Battery state values: NA, Low or Normal.
 */
namespace ProFit.Application.GlobalViews.Toast
{
    public enum BatteryState { NA, Low, Normal };
}
