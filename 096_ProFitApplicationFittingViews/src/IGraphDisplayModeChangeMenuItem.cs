/*
 * Describes a graph display mode menu item through its name, enabled and active flags, and
 * selection command, plus a method that raises its property notifications again.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews
{
   public interface IGraphDisplayModeChangeMenuItem
   {
      string DisplayName { get; }

      bool IsEnabled { get; }

      bool IsActive { get; }

      DelegateCommand Selected { get; }

      void RaisePropertyChangeNotifications();
   }
}
