namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    /// <summary>
    /// Scan and connection times are given in milliseconds and sent in the dongle's 0.625 ms units:
    /// the milliseconds are multiplied by this factor (as SetScanParametersCommand does).
    /// </summary>
    internal static class ScanParameterConstants
    {
        public const double ScanConnectParamsTimeMsConversionFactorDivisor = 1.6;
    }
}
