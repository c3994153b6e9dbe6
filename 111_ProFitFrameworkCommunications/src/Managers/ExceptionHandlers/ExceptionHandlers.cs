/*
 * Handlers for specific communication exceptions on one fitting side. CanHandle picks the handler,
 * and Handle either shows a modal error box at once or queues a warning in
 * DisplayWarningMessageManager and asks it to display. Handlers that test with "is" match only the
 * exception's own type. Handlers that use ContainsExceptionOfType also match when the exception
 * contains one of the given type. None of the handlers here reads errorMsg.
 */
using System;
using System.Globalization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Shared.Framework.MVVM;

namespace ProFit.Framework.Communications.Managers.ExceptionHandlers
{
    /// <summary>
    /// Logs the checksum failure in full but shows the user a side-specific retry message instead
    /// of the exception text.
    /// </summary>
    internal class ChecksumExceptionHandler : ICommunicationsExceptionHandler
    {
        private readonly IMessageUIProvider _messageProvider;

        internal ChecksumExceptionHandler(IMessageUIProvider messageProvider)
        {
            _messageProvider = messageProvider;
        }

        public bool CanHandle(Exception exception)
        {
            return exception is ChecksumException;
        }

        public void Handle(FittingSide side, string errorMsg, Exception exception)
        {
            BasicLogManager.GetLogger(typeof(Communications.CommunicationsManagers.CommunicationsManager)).Info(
                string.Format(CultureInfo.InvariantCulture, "Communications - Exception for {0} side: {1} - {2}", 
                side, exception.Message, "Log details on this checksum error but display different message to the user"), exception);

            // This is a special case when the left/right sides are mixed up because of multicast issues
            // We want to replace generic checksum message with a request for the user to retry
            var message = exception.Message;

            // For Left or Right the text is replaced. For any other side, such as Binaural, the
            // original exception message is shown.
            if (FittingSide.Left == side)
            {
                message = UITranslator.GetString(ProFitStringKeys.FittingStatusCheckSumErrorBecauseSideMixUpLeft);
            }
            else if (FittingSide.Right == side)
            {
                message = UITranslator.GetString(ProFitStringKeys.FittingStatusCheckSumErrorBecauseSideMixUpRight);
            }
        
            _messageProvider
                .GetUIObject(
                message,
                string.Format("{0} - {1}", UITranslator.GetString(ProFitStringKeys.GENERIC_Error), UITranslator.GetString(side == FittingSide.Left ? ProFitStringKeys.GENERIC_leftside : ProFitStringKeys.GENERIC_rightside)), MessageBoxButtons.Ok,
                    MessageIcon.Error)
                .Show();
        }
    }

    internal class DeviceIsNotReadyToBeFitExceptionHandler : ICommunicationsExceptionHandler
    {
        private readonly IMessageUIProvider _messageProvider;

        internal DeviceIsNotReadyToBeFitExceptionHandler(IMessageUIProvider messageProvider)
        {
            _messageProvider = messageProvider;
        }

        public bool CanHandle(Exception exception)
        {
            return exception is DeviceIsNotReadyToBeFitException;
        }

        public void Handle(FittingSide side, string errorMsg, Exception exception)
        {
            var caption = UITranslator.GetString(ProFitStringKeys.CommunicationDeviceIsNotReadyToFit_Caption);
            // Any side other than Left gets the right-side text.
            var message = side == FittingSide.Left
                ? UITranslator.GetString(ProFitStringKeys.COM_DeviceIsNotReadyToFit_LeftSide)
                : UITranslator.GetString(ProFitStringKeys.COM_DeviceIsNotReadyToFit_RightSide);

            _messageProvider
                .GetUIObject(message, caption, MessageBoxButtons.Ok, MessageIcon.Error)
                .Show();
        }
    }

    internal class FirmwareNotSupportedExceptionHandler : ICommunicationsExceptionHandler
    {
        private readonly DisplayWarningMessageManager _displayWarningMessageManager;

        internal FirmwareNotSupportedExceptionHandler(DisplayWarningMessageManager displayWarningMessageManager)
        {
            _displayWarningMessageManager = displayWarningMessageManager;
        }

        public bool CanHandle(Exception exception)
        {
            // Also matches wrapped exceptions, so the firmware configuration error is caught even
            // when it arrives inside another exception.
            return exception.ContainsExceptionOfType(typeof(PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersionIsNotSupportedException));
        }

        public void Handle(FittingSide side, string errorMsg, Exception exception)
        {
            // ToSide converts to the Side type that the warning manager expects, and
            // AddMessageForSide throws if the result is Side.None.
            _displayWarningMessageManager.AddMessageForSide(DisplayWarningMessageManager.WarningMessageCategory.FirmwareNotSupported, side.ToSide());
            _displayWarningMessageManager.DisplayWarningMessages();
        }
    }

    internal static class CommunicationsExceptionHandlerExtensions
    {
        /// <summary>
        /// Returns an empty string for any side other than Left or Right, so a Binaural caption
        /// built from it ends in "Error - ".
        /// </summary>
        public static string GetTranslatedSide(this FittingSide side)
        {
            var sideString = string.Empty;
            if (side == FittingSide.Right)
            {
                sideString = UITranslator.GetString(ProFitStringKeys.GENERIC_rightside);
            }
            else if (side == FittingSide.Left)
            {
                sideString = UITranslator.GetString(ProFitStringKeys.GENERIC_leftside);
            }

            return sideString;
        }
    }

    internal class MdaVersionIsNotSupportedExceptionHandler : ICommunicationsExceptionHandler
    {
        private readonly IMessageUIProvider _messageProvider;
        private readonly DisplayWarningMessageManager _displayWarningMessageManager;

        internal MdaVersionIsNotSupportedExceptionHandler(IMessageUIProvider messageProvider, DisplayWarningMessageManager displayWarningMessageManager)
        {
            _messageProvider = messageProvider;
            _displayWarningMessageManager = displayWarningMessageManager;
        }

        public bool CanHandle(Exception exception)
        {
            return exception.ContainsExceptionOfType(typeof(MdaVersionIsNotSupportedException));
        }

        public void Handle(FittingSide side, string errorMsg, Exception exception)
        {
            // Gets the contained exception itself, since the one passed in may only wrap it.
            var mdaVersionIsNotSupportedException = exception.GetExceptionOfType<MdaVersionIsNotSupportedException>();
            // A reported major version of 0 takes the same message as a device that is not ready
            // to fit, shown at once. Any other version queues an upgrade warning for the side.
            if (mdaVersionIsNotSupportedException.Version.Major == 0)
            {
                var message = side == FittingSide.Left
                    ? UITranslator.GetString(ProFitStringKeys.COM_DeviceIsNotReadyToFit_LeftSide)
                    : UITranslator.GetString(ProFitStringKeys.COM_DeviceIsNotReadyToFit_RightSide);

                _messageProvider
                    .GetUIObject(message,
                        string.Format("{0} - {1}", UITranslator.GetString(ProFitStringKeys.GENERIC_Error), side.GetTranslatedSide()), MessageBoxButtons.Ok,
                        MessageIcon.Error)
                    .Show();
            }
            else
            {
                _displayWarningMessageManager.AddMessageForSide(DisplayWarningMessageManager.WarningMessageCategory.ApplicationUpgradeNeeded, side.ToSide());
                _displayWarningMessageManager.DisplayWarningMessages();
            }
        }
    }

    internal class ResetAidSideFailureExceptionHandler : ICommunicationsExceptionHandler
    {
        private readonly IMessageUIProvider _messageProvider;

        internal ResetAidSideFailureExceptionHandler(IMessageUIProvider messageProvider)
        {
            _messageProvider = messageProvider;
        }

        public bool CanHandle(Exception exception)
        {
            return exception is ResetAidSideFailureException;
        }

        /// <summary>
        /// Ignores the side and shows a fixed swap-side error.
        /// </summary>
        public void Handle(FittingSide side, string errorMsg, Exception exception)
        {
            _messageProvider
                .GetUIObject(
                    UITranslator.GetString(ProFitStringKeys.COM_SwapSideError), 
                    UITranslator.GetString(ProFitStringKeys.COM_CouldNotResetAidSide),
                    MessageBoxButtons.Ok, MessageIcon.Error)
                .Show();
        }
    }
}
