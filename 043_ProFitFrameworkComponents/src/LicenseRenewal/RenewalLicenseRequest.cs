/*
 * Carries a renewal code and an account number together as one mutable value; nothing here checks
 * or changes them.
 */
using System;

namespace ProFit.Framework.Components.LicenseRenewal
{
    public struct RenewalLicenseRequest
    {
        #region Constructor
        /// <summary>
        /// Both strings are stored exactly as given, null included.
        /// </summary>
        public RenewalLicenseRequest(String renewalCode, String accountNumber)
        {
            this.RenewalCode = renewalCode;
            this.AccountNumber = accountNumber;
        }
        #endregion Constructor

        #region Public Properties
        public String RenewalCode { get; set; }

        public String AccountNumber { get; set; }
        #endregion Public Properties
    }
}
