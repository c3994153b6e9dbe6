/*
 * Up/down factory that combines per-side commands into a composite move-next command. It picks the
 * element type from the first command: list-valued when that command is already a composite,
 * single-valued otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class MoveNextUpDownAdjustmentViewModelFactory<T> : UpDownAdjustmentViewModelFactory<T>
    {
        #region Base Class Overrides

        protected override CompositeCommand CreateCompositeCommand(IEnumerable<ICommand> commands, CreateCommandTransaction createCommandTransaction = null)
        {
            // First() throws on an empty sequence, so at least one command is required.
            if (commands.First() is CompositeMoveNextCommand<T>)
            {
                return new CompositeMoveNextCommand<IList<T>>(commands.Select(x => x as IMoveNextCommand<IList<T>>), createCommandTransaction);
            }
            return new CompositeMoveNextCommand<T>(commands.Select(x => x as IMoveNextCommand<T>), createCommandTransaction);
        }

        #endregion
    }
}
