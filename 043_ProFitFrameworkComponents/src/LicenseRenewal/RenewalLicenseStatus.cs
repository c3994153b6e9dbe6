/*
 * Holds a snapshot of license renewal state as a mutable value type and renders it as one line of
 * text. Every property is set only from what the caller passes or assigns, and nothing here
 * derives one value from another, so HasLicense, DaysRemaining and WhyInvalid are not kept
 * consistent with each other.
 */
using System;
using System.Text;

namespace ProFit.Framework.Components.LicenseRenewal
{
    public struct RenewalLicenseStatus
    {
        #region Constructor
        /// <summary>
        /// Copies each argument straight into its property; a default instance instead has false
        /// flags, zero days, a null code and DateTime.MinValue.
        /// </summary>
        public RenewalLicenseStatus(
            Boolean hasLicense,
            Int32 daysRemaining,
            Boolean isInGracePeriod,
            Boolean isWithinRenewalDate,
            Boolean shouldPromptForRenewalCode,
            String renewalCode,
            DateTime renewalDate,
            RenewalInvalidState whyInvalid)
        {
            this.HasLicense = hasLicense;
            this.DaysRemaining = daysRemaining;
            this.IsInGracePeriod = isInGracePeriod;
            this.IsWithinRenewalDate = isWithinRenewalDate;
            this.ShouldPromptForRenewalCode = shouldPromptForRenewalCode;
            this.RenewalCode = renewalCode;
            this.RenewalDate = renewalDate;
            this.WhyInvalid = whyInvalid;
        }
        #endregion Constructor

        #region Public Properties
        public Boolean HasLicense { get; set; }

        public Int32 DaysRemaining { get; set; }

        public Boolean IsInGracePeriod { get; set; }
        
        public Boolean IsWithinRenewalDate { get; set; }

        public Boolean ShouldPromptForRenewalCode { get; set; }

        public String RenewalCode { get; set; }

        public DateTime RenewalDate { get; set; }

        public RenewalInvalidState WhyInvalid { get; set; }

        #endregion Public Properties

        #region Public Methods
        public override String ToString()
        {
            StringBuilder sbToString = new StringBuilder($"{nameof(this.HasLicense)}: {this.HasLicense}, {nameof(this.DaysRemaining)}: {this.DaysRemaining}, ");
            sbToString.Append(FormattableString.Invariant($"{nameof(this.IsInGracePeriod)}: {this.IsInGracePeriod}, {nameof(this.IsWithinRenewalDate)}: {this.IsWithinRenewalDate}, "));
            // The renewal code follows with no name label, so it shows only as its bare value
            // between commas.
            sbToString.Append(FormattableString.Invariant($"{nameof(this.ShouldPromptForRenewalCode)}: {this.ShouldPromptForRenewalCode}, {this.RenewalCode}, "));
            // The invariant culture writes the date in month/day/year order with a 24-hour time.
            sbToString.Append(FormattableString.Invariant($"{nameof(this.RenewalDate)}: {this.RenewalDate}, {nameof(this.WhyInvalid)}: {this.WhyInvalid}"));

            return sbToString.ToString();
        }
        #endregion Public Methods
    }
}
