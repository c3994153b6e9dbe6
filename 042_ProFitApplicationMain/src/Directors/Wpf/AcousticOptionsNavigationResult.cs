/*
 * A navigation result from the acoustic options dialog that adds, to the completion state, whether
 * a receiver change left any component invalid; the flag defaults to false.
 */
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AcousticOptionsNavigationResult : NavigationResult
    {
        public AcousticOptionsNavigationResult(NavigationCompletionState enumValue, bool receiverChangeInvalidatedComponents = false)
            : base(enumValue)
        {
            ReceiverChangeInvalidatedComponents = receiverChangeInvalidatedComponents;
        }

        public bool ReceiverChangeInvalidatedComponents { get; }
    }
}
