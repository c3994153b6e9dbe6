/*
 * Pairs two serial number strings into one mutable value; the constructor stores both unchanged,
 * and a default instance leaves both null.
 */
using System;

namespace ProFit.Framework.Components.SerialNumber
{
    public struct DecryptedSerialNumbers
    {
        #region Constructor
        public DecryptedSerialNumbers(String serialNumber1, String serialNumber2)
        {
            SerialNumber1 = serialNumber1;
            SerialNumber2 = serialNumber2;
        }
        #endregion Constructor

        #region Public Properties
        public String SerialNumber1 { get; set; }

        public String SerialNumber2 { get; set; }
        #endregion Public Properties
    }
}
