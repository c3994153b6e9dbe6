/*
 * Lets a caller set a new FittingType, with no member to read it back.
 */
using ProFit.Framework.Communications;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    public interface IFittingTypeAccess
    {
        void UpdateFittingType(FittingType newFittingType);
    }
}
