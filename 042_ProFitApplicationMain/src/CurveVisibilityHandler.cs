using System;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Determines the visibility of curves - responsible for all or some of the curves depending on
    /// type of derived class. The values are static - need to resubscribe to VisibleChanged, and
    /// refetch the property values to get updated visibility values. This way we don't need to keep
    /// around lots of handlers if FittingViews keep and refresh all manager classes.
    /// </summary>
    public abstract class CurveVisibilityHandler : IDisposable
    {
        /// <summary>
        /// Disabled until AddHandler sets the type, so a handler that was never added takes no part
        /// in the vote.
        /// </summary>
        CurvesVisibilityManager.VisibilityHandlerType _handlerType = CurvesVisibilityManager.VisibilityHandlerType.Disabled;

        #region Public Accesors

        /// <summary>
        /// Show the loud map.
        /// </summary>
        public abstract bool LoudVisible { get; }

        /// <summary>
        /// Show the soft map.
        /// </summary>
        public abstract bool SoftVisible { get; }

        /// <summary>
        /// Show the ave map.
        /// </summary>
        public abstract bool AverageVisible { get; }

        /// <summary>
        /// Show the max output curve.
        /// </summary>
        public abstract bool MaxOutputVisible { get; }

        /// <summary>
        /// Show the threshold curve.
        /// </summary>
        public abstract bool ThresholdVisible { get; }

        /// <summary>
        /// Specifies curve for multicurve input stimulus.
        /// </summary>
        public abstract bool MulticurveInputStimulusVisible { get; }

        /// <summary>
        /// Specifies how this handler's values are combined with the others.
        /// </summary>
        public CurvesVisibilityManager.VisibilityHandlerType HandlerType
        {
            get { return this._handlerType; }
            set { this._handlerType = value; }
        }

        #endregion

        public CurveVisibilityHandler()
        {
        }

        #region Events

        /// <summary>
        /// This is fired when any of the values change.
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Helper to fire the Visible change event.
        /// </summary>
        protected void FireVisibleChanged()
        {
            // Copies the delegate via ?. so that an unsubscribe on another thread cannot cause a
            // null call.
            VisibleChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Interface dispose.
        /// </summary>
        public abstract void Dispose();
    }
}
