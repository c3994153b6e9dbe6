namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    /// <summary>
    /// The tag byte that leads each exception record on the proxy stream.
    /// </summary>
    internal enum KnownExceptionType : byte
    {
        Exception,
        ProgrammerException,
        SpeedPortProgrammerSDKException,
        HiProException,
        DotNetProxyException,
        ArgumentException,
        ArgumentNullException,
        ArgumentOutOfRangeException,
        InvalidOperationException
    }
}
