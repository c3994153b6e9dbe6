/*
 * Communications exception saying the aid needs a newer ProFit version. Besides the plain message
 * constructors, it can build a localized message from the fitting side and the programmer's
 * display name.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;
    using System.Globalization;
    using ProFit.Framework.Components;
    using ProFit.Framework.Communications.Interfaces;

    public class AidNeedsNewVersionOfProFitException : CommunicationsException
    {
        public AidNeedsNewVersionOfProFitException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Builds the message through GetMessageForSide, so a null programmerInfo throws before the
        /// base constructor runs. The inner exception defaults to null.
        /// </summary>
        public AidNeedsNewVersionOfProFitException(FittingSide side, IProgrammerInformation programmerInfo, Exception inner = null)
            : this(GetMessageForSide(side, programmerInfo), inner)
        {
        }

        /// <summary>
        /// Picks the both-sides wording only for FittingSide.Binaural and fills in the programmer's
        /// display name; programmerInfo must not be null.
        /// </summary>
        public static string GetMessageForSide(FittingSide side, IProgrammerInformation programmerInfo)
        {
            return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(side == FittingSide.Binaural ? ProFitStringEnums.ProFitStringKeys.ProFitSupport_AidNeedsNewVersionOfProFitBothSides : ProFitStringEnums.ProFitStringKeys.ProFitSupport_AidNeedsNewVersionOfProFit), programmerInfo.DisplayName);
        }
        
        public AidNeedsNewVersionOfProFitException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
