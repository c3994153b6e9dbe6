/*
 * Command base that is disabled whenever the application view reports any of its blocking
 * categories as blocked. The constructor subscribes to the view's blocking-context changes so
 * bound controls re-query CanExecute. Subclasses can add categories beyond the one passed in.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Commands
{
    public abstract class BlockableCommandBase : CommandBase
    {
        private readonly List<UIActionCategory> _blockingCategories = new List<UIActionCategory>();

        public BlockableCommandBase(UIActionCategory blockingCategory)
        {
            ProFitController.Instance.View.UIBlockingContextChanged += OnBlockingContextChanged;
            AddBlockingCategory(blockingCategory);

            Log = BasicLogManager.GetLogger(GetType());
        }

        private void OnBlockingContextChanged(object sender, System.EventArgs e)
        {
            FireCanExecuteChanged();
        }

        protected IBasicLog Log { get; }

        /// <summary>
        /// None is never stored, so passing it adds no blocking condition.
        /// </summary>
        protected void AddBlockingCategory(UIActionCategory blockingCategory)
        {
            if (blockingCategory != UIActionCategory.None)
            {
                _blockingCategories.Add(blockingCategory);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Returns true when no category is stored or none of them is blocked.
            if (_blockingCategories.Any(c => ProFitController.Instance.View.IsBlocked(c)))
            {
                return false;
            }

            return true;
        }
    }
}
