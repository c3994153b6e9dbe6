using System;
using System.Collections.Generic;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Abstract base class for audiogram visibility updaters.  Derived classes worry about creating and registering
    /// appropriate CurveVisibilityHandler objects.  This class is then responsible for determining the current visibility
    /// state, and pushing those values into the audiogram control(s) that need them.
    /// </summary>
    /// <remarks>
    /// The handlers must be disconnected when removed: the application is static, so a handler that stays connected
    /// keeps whatever was listening to its events from ever being garbage collected.
    /// </remarks>
    public abstract class CurvesVisibilityManager : IDisposable
    {
        /// <summary>
        /// SimpleVote handlers are ANDed, and OverridingTrueOnly handlers are then ORed on top;
        /// Disabled handlers are ignored.
        /// </summary>
        public enum VisibilityHandlerType
        {
            OverridingTrueOnly,
            SimpleVote,
            Disabled
        }

        private List<CurveVisibilityHandler> _VisibilityHandlers;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected CurvesVisibilityManager()
        {
            _VisibilityHandlers = new List<CurveVisibilityHandler>();
        }

        /// <summary>
        /// Adds a visibility handler.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="handlerType"></param>
        protected void AddHandler(CurveVisibilityHandler handler, VisibilityHandlerType handlerType)
        {
            handler.HandlerType = handlerType;
            // The manager subscribes here and unsubscribes in SafeRemoveHandler; the two must stay
            // paired.
            handler.VisibleChanged += new EventHandler(this.CurveVisiblityHandler_VisibleChanged);
            _VisibilityHandlers.Add(handler);
        }

        /// <summary>
        /// Removes specified handlers.
        /// </summary>
        /// <param name="handlerType"></param>
        protected void RemoveHandlers(Type handlerType)
        {
            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for (int i = _VisibilityHandlers.Count - 1; i >= 0; i--)
            {
                // Matches the exact runtime type only; subclasses of handlerType are not removed.
                if (_VisibilityHandlers[i].GetType() == handlerType) SafeRemoveHandler(i);
            }
        }
        /// <summary>
        /// Returns the first handler of exactly that type, or null when there is none.
        /// </summary>
        protected CurveVisibilityHandler GetHandler(Type handlerType)
        {
            for (int i = 0; i < _VisibilityHandlers.Count; i++)
            {
                if (_VisibilityHandlers[i].GetType() == handlerType)
                    return _VisibilityHandlers[i];
            }
            return null;
        }
        protected bool DoesHandlerExist(Type handlerType)
        {
            return GetHandler(handlerType) != null;
        }

        protected void RemoveAllHandlers()
        {
            while (_VisibilityHandlers.Count > 0)
            {
                SafeRemoveHandler(0);
            }
        }

        /// <summary>
        /// Safely removes a handler.
        /// </summary>
        /// <param name="index">index of item to remove.</param>
        private void SafeRemoveHandler(int index)
        {
            // Unsubscribes before disposing, so events raised during Dispose do not trigger a
            // refresh.
            CurveVisibilityHandler handler = _VisibilityHandlers[index];
            handler.VisibleChanged -= new EventHandler(this.CurveVisiblityHandler_VisibleChanged);
            _VisibilityHandlers.RemoveAt(index);
            handler.Dispose();
        }

        /// <summary>
        /// Calls run all handlers again.
        /// </summary>
        public virtual void RefreshVisibility()
        {
            RunAllHandlers();
        }

        /// <summary>
        /// Apply all handlers and update the graph.
        /// </summary>
        protected void RunAllHandlers()
        {
            // Each curve starts visible, so with no voting handlers everything is shown.
            bool loudCurveVisible = true;
            bool softCurveVisible = true;
            bool averageCurveVisible = true;
            bool maxOutputCurveVisible = true;
            bool thresholdCurveVisible = true;
            bool multicurveVisible = true;

            foreach (CurveVisibilityHandler handler in _VisibilityHandlers)
            {
                // Any single false vote hides the curve; for example, the votes true, false, true
                // give false.
                if (handler.HandlerType == VisibilityHandlerType.SimpleVote)
                {
                    loudCurveVisible &= handler.LoudVisible;
                    softCurveVisible &= handler.SoftVisible;
                    averageCurveVisible &= handler.AverageVisible;
                    maxOutputCurveVisible &= handler.MaxOutputVisible;
                    thresholdCurveVisible &= handler.ThresholdVisible;
                    multicurveVisible &= handler.MulticurveInputStimulusVisible;
                }
            }

            // override vote next
            foreach (CurveVisibilityHandler handler in _VisibilityHandlers)
            {
                if (handler.HandlerType == VisibilityHandlerType.OverridingTrueOnly)
                {
                    // intentional bit wise OR because that is how this operates.
                    loudCurveVisible |= handler.LoudVisible;
                    softCurveVisible |= handler.SoftVisible;
                    averageCurveVisible |= handler.AverageVisible;
                    maxOutputCurveVisible |= handler.MaxOutputVisible;
                    thresholdCurveVisible |= handler.ThresholdVisible;
                    multicurveVisible |= handler.MulticurveInputStimulusVisible;
                }
            }

            // The pushes happen in a fixed order; derived classes receive every value even when it
            // has not changed.
            LoudCurveVisible = loudCurveVisible;
            SoftCurveVisible = softCurveVisible;
            AverageCurveVisible = averageCurveVisible;
            MaxOutputCurveVisible = maxOutputCurveVisible;
            ThresholdCurveVisible = thresholdCurveVisible;
            MulticurveVisible = multicurveVisible;
        }

        /// <summary>
        /// Called when a handler's visibility value changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurveVisiblityHandler_VisibleChanged(object sender, EventArgs e)
        {
            RefreshVisibility();
        }

        /// <summary>
        /// No-op setters by default, so derived managers override only the curves their graph has.
        /// </summary>
        protected virtual bool LoudCurveVisible { set { } }
        protected virtual bool SoftCurveVisible { set { } }
        protected virtual bool AverageCurveVisible { set { } }
        protected virtual bool MaxOutputCurveVisible { set { } }
        protected virtual bool ThresholdCurveVisible { set { } }
        protected virtual bool MulticurveVisible { set { } }

        /// <summary>
        /// Inherited, interface Dispose.
        /// </summary>
        public virtual void Dispose()
        {
            RemoveAllHandlers();
        }
    }
}
