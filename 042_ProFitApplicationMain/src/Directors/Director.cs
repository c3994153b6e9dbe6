using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Directors
{
    /// <summary>
    /// Everything about a director that doesn't care what type of UI object it is managing.
    /// </summary>
    public abstract class Director : PropertyChangedViewModel
    {
        #region Public Methods
        /// <summary>
        /// Show the directed item
        /// </summary>
        public virtual void Show()
        {
        }

        /// <summary>
        /// Hide the directed item
        /// </summary>
        public virtual void Hide()
        {
        }

        /// <summary>
        /// Show everything for the directed item
        /// </summary>
        public virtual void ShowCompletely()
        {
            // By default showing completely is the same as Show; subclasses override to show more.
            Show();
        }

        /// <summary>
        /// Hide everything for the directed item
        /// </summary>
        public virtual void HideCompletely()
        {
            // By default hiding completely is the same as Hide.
            Hide();
        }
        #endregion
    }
}
