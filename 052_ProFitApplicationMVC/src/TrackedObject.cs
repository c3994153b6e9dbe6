/*
 * Pairs an object with the rule that decides how its owning controller releases it, and applies
 * that rule on request.
 */
using System;
using System.Globalization;

namespace ProFit.Application.MVC
{
    internal class TrackedObject
    {
        public TrackedObject(object objectToTrack, DisposalRule disposalRule)
        {
            this._objectToTrack = objectToTrack;
            this._disposalRule = disposalRule;
        }

        public object ObjectToTrack
        {
            get { return this._objectToTrack; }
        }
        public DisposalRule DisposalRule
        {
            get { return this._disposalRule; }
        }

        /// <summary>
        /// The close and dispose steps rely on type checks: an object that does not implement
        /// IWindowOperations or IDisposable is silently skipped for that step.
        /// </summary>
        public void PerformDisposalRule()
        {
            switch (this.DisposalRule)
            {
                case DisposalRule.Close:
                    this.PerformClose();
                    break;

                case DisposalRule.Dispose:
                    this.PerformDispose();
                    break;

                case DisposalRule.CloseAndDispose:
                    this.PerformClose();
                    this.PerformDispose();
                    break;

                // Unknown is treated the same as DoNothing.
                case DisposalRule.Unknown:
                case DisposalRule.DoNothing:
                    break;

                default:
                    // Any other enum value, such as an integer cast to DisposalRule, throws, which
                    // also stops DisposeTrackedObjects before it clears its list.
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Unhandled DisposalRule {0}", this.DisposalRule));
            }
        }

        private void PerformClose()
        {
            var windowOperations = this.ObjectToTrack as IWindowOperations;
            windowOperations?.PerformClose();
        }

        private void PerformDispose()
        {
            var disposableObject = this.ObjectToTrack as IDisposable;
            disposableObject?.Dispose();
        }

        private object _objectToTrack;
        private DisposalRule _disposalRule;
    }
}
