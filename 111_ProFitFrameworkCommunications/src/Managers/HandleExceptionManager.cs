/*
 * Sends a communication exception for one side to the first registered handler whose CanHandle
 * accepts it, running synchronously through InvokeNow, and returns whether it was handled. When no
 * handler matches, errorMsg is shown in a warning box only while a fitting is active. Otherwise
 * the method returns false so that the caller deals with the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Framework.Communications.Managers.ExceptionHandlers;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Shared.Framework.MVVM;

namespace ProFit.Framework.Communications.Managers
{
    internal class HandleExceptionManager
    {
        private readonly IMessageUIProvider _messageProvider;
        private readonly Func<bool> _isFittingActive;
        private readonly IBeginInvoke _beginInvoke;
        private readonly IEnumerable<ICommunicationsExceptionHandler> _exceptionHandlers;

        internal HandleExceptionManager(IBeginInvoke beginInvoke, IMessageUIProvider messageProvider,
            Func<bool> isFittingActive, DisplayWarningMessageManager displayWarningMessageManager)
        {
            _beginInvoke = beginInvoke;
            _messageProvider = messageProvider;
            _isFittingActive = isFittingActive;
            // The order matters: FirstOrDefault takes the first match, so an exception that two
            // handlers both accept goes to the earlier one.
            _exceptionHandlers = new ICommunicationsExceptionHandler[]
            {
                new FirmwareNotSupportedExceptionHandler(displayWarningMessageManager),
                new ResetAidSideFailureExceptionHandler(messageProvider),
                new ChecksumExceptionHandler(messageProvider),
                new MdaVersionIsNotSupportedExceptionHandler(messageProvider, displayWarningMessageManager),
                new DeviceIsNotReadyToBeFitExceptionHandler(messageProvider)
            };
        }

        public bool HandleExceptionIfNeeded(FittingSide side, string errorMsg, Exception exception)
        {
            // InvokeNow returns the lambda's result, so the caller gets the handled flag only
            // after any box has been shown.
            return _beginInvoke.InvokeNow(() =>
            {
                var exceptionHandler = _exceptionHandlers.FirstOrDefault(
                    (ICommunicationsExceptionHandler exceptionHandler) => exceptionHandler.CanHandle(exception));
                if (exceptionHandler == null)
                {
                    return DefaultExceptionHandler(side, errorMsg);
                }

                exceptionHandler.Handle(side, errorMsg, exception);
                return true;
            });
        }

        private bool DefaultExceptionHandler(FittingSide side, string errorMsg)
        {
            // _isFittingActive is evaluated on every call, so the fallback follows the current
            // fitting state.
            if (!_isFittingActive())
            {
                return false;
            }

            // Any side other than Left gets the right-side label in the caption.
            _messageProvider.GetUIObject(
                errorMsg, string.Format("{0} - {1}", UITranslator.GetString(ProFitStringKeys.GENERIC_Error), UITranslator.GetString(side == FittingSide.Left ? ProFitStringKeys.GENERIC_leftside : ProFitStringKeys.GENERIC_rightside)), MessageBoxButtons.Ok, MessageIcon.Warning)
                .Show();
            return true;
        }
    }
}
