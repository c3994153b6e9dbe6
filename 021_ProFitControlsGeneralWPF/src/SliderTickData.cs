/*
 * Plain mutable data for one slider position, which SliderControl reads and updates.
 */
namespace ProFit.Controls.General.WPF
{
    public class SliderTickData
    {
        #region Selected
        /// <summary>
        /// SliderControl moves this flag as the slider changes. When a tick list is applied, the
        /// first tick carrying it becomes current.
        /// </summary>
        public bool Selected
        {
            get;
            set;
        }
        #endregion Selected

        #region Label
        public string? Label
        {
            get;
            set;
        }
        #endregion Label

        #region UseAlternateTickTemplate
        public bool UseAlternateTickTemplate
        {
            get;
            set;
        }
        #endregion UseAlternateTickTemplate

        #region Param
        public object? Param
        {
            get;
            set;
        }
        #endregion Param

        #region Home
        /// <summary>
        /// Marks the reference position the shaded bar grows from; only the first marked tick
        /// counts.
        /// </summary>
        public bool Home
        {
            get;
            set;
        }
        #endregion Home

        #region SelectOnDragReleaseOnly
        /// <summary>
        /// When true on the tick a thumb drag reaches, the value command waits for the drag's
        /// release.
        /// </summary>
        public bool SelectOnDragReleaseOnly
        {
            get;
            set;
        }
        #endregion SelectOnDragReleaseOnly
    }
}
