/*
 * Asynchronous on/off switches for scatternet mode and accessory pairable mode.
 */
namespace ProFit.Framework.Communications.Interfaces;

using System.Threading.Tasks;

public interface IScatternetControl
{
    Task ModifyScatternetAsync(bool enableScatternet);
    Task ModifyAccessoryPairableModeAsync(bool enableAccessoryPairableMode);
}
