/*
 * Reports whether the taskbar can currently be reached.
 */
namespace ProFit.Application.FittingLogicCore;

public interface ICanAccessTaskbar
{
    bool IsTaskbarAccessible { get; }
}
